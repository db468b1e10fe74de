/*
 * Holds the settings for the hub a package connects to, plus two resource base classes.
 * ObdenixHubInfo keeps the hub address, a group key, the MQTT server details and license state as
 * change-notifying properties. Setting HubUrl also announces IsCloudHub and IsDebugHub, which test
 * HubUrl's prefix against GetCloudHubUrl. ObdenixHubInfoResponse carries the same MQTT and license
 * fields, with the license type as an int. CloudResourceInfo adds a cloud file identifier that
 * becomes the Source XML attribute. ConnectionResourceInfo links a resource to a package
 * connection by id and removes the old connection when the id changes and nothing else uses it.
 */
using Newtonsoft.Json;
using Obdenix.Common.Core.Versioning;
using Obdenix.Designer.Core;
using System;
using System.Linq;
using System.Xml;
using Obdenix.Designer.Json;
using Obdenix.Common;
using System.Net.Http;
using System.Globalization;
using Obdenix.Designer.ConnectionManager;
using Microsoft.Win32;
using Obdenix.Common.Exceptions;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Settings of one hub connection. The constructor calls SetUnchanged before any property is
    /// set, and EqualsOrEmpty uses such a freshly built instance as its empty reference.
    /// </summary>
    public class ObdenixHubInfo : InfoObject
    {

        private string _hubUrl;
        private string _userGroupKey;
        private string _mqttServer;
        private int _mqttServerPort;
        private bool _isMQTTSecureChannel;
        private bool _autoSynchronize;
        /// <summary>
        /// Backs the serialized license property, which is separate from _licenseType behind the
        /// JSON-ignored LicenseType.
        /// </summary>
        private HubLicenseType _license;
        private bool _isMqttRunning;
        private bool _licenseIsValid;
        private HubLicenseType _licenseType;
        private string _hubVersion;
        private string _licenseExpirationDate;
        private int _licenseDaysToExpiration;

        private ObdenixHub _obdenixHub;

        /// <summary>
        /// Gets or sets the hub file the package was opened from (its origin and manifest values).
        /// </summary>
        [JsonIgnore]
        public ObdenixHub ObdenixHub
        {
            get => _obdenixHub;
            set => SetProperty(value, ref _obdenixHub, nameof(ObdenixHub));
        }

        public HubLicenseType license
        {
            get => _license;
            // The name passed with the change notice is the field name _license, not the property
            // name license.
            set => SetProperty(value, ref _license, nameof(_license));
        }

        public string HubUrl
        {
            get { return this._hubUrl; }
            // Both IsCloudHub and IsDebugHub are computed from HubUrl, so each change to it also
            // raises their change notices.
            set
            {
                this.SetProperty(value, ref this._hubUrl);
                this.RaisePropertyChanged(nameof(this.IsCloudHub));
                this.RaisePropertyChanged(nameof(this.IsDebugHub));
            }
        }
        /// <summary>
        /// JSON output goes through PasswordJsonConverter, while ToXml separately passes the value
        /// through CryptoBase.EncryptText.
        /// </summary>
        [JsonConverter(typeof(PasswordJsonConverter))]
        public string UserGroupKey
        {
            get { return this._userGroupKey; }
            set { this.SetProperty(value, ref this._userGroupKey); }
        }

        public string MQTTServer
        {
            get { return this._mqttServer; }
            set { this.SetProperty(value, ref this._mqttServer); }
        }

        public int MQTTServerPort
        {
            get { return this._mqttServerPort; }
            set { this.SetProperty(value, ref this._mqttServerPort); }
        }

        public bool IsMQTTSecureChannel
        {
            get { return this._isMQTTSecureChannel; }
            set { this.SetProperty(value, ref this._isMQTTSecureChannel); }
        }

        public bool AutoSynchronize
        {
            get { return this._autoSynchronize; }
            set { this.SetProperty(value, ref this._autoSynchronize); }
        }

        /// <summary>
        /// This and the next two status properties are left out of JSON, and ToXml does not write
        /// them either, so neither path here persists them.
        /// </summary>
        [JsonIgnore]
        public bool IsMQTTRunning
        {
            get { return this._isMqttRunning; }
            set { this.SetProperty(value, ref this._isMqttRunning); }
        }

        [JsonIgnore]
        public bool LicenseIsValid
        {
            get { return this._licenseIsValid; }
            set { this.SetProperty(value, ref this._licenseIsValid); }
        }

        [JsonIgnore]
        public HubLicenseType LicenseType
        {
            get { return this._licenseType; }
            set { this.SetProperty(value, ref this._licenseType); }
        }

        /// <summary>
        /// HubVersion and the two expiration values below go to JSON but are not written by ToXml.
        /// </summary>
        public string HubVersion
        {
            get { return this._hubVersion; }
            set { this.SetProperty(value, ref this._hubVersion); }
        }

        public string LicenseExpirationDate
        {
            get { return this._licenseExpirationDate; }
            set { this.SetProperty(value, ref this._licenseExpirationDate); }
        }

        public int LicenseDaysToExpiration
        {
            get { return this._licenseDaysToExpiration; }
            set { this.SetProperty(value, ref this._licenseDaysToExpiration); }
        }

        [JsonIgnore]
        public bool IsCloudHub
        {
            // The prefix test is case-insensitive and accepts either cloud address. For example,
            // GetCloudHubUrl(false) + "/api" gives true here and false for IsDebugHub. A null or
            // empty HubUrl gives false.
            get { return !string.IsNullOrEmpty(HubUrl) && (HubUrl.StartsWith(GetCloudHubUrl(false), StringComparison.InvariantCultureIgnoreCase) || HubUrl.StartsWith(GetCloudHubUrl(true), StringComparison.InvariantCultureIgnoreCase)); }
        }

        [JsonIgnore]
        public bool IsDebugHub
        {
            get { return !string.IsNullOrEmpty(HubUrl) && HubUrl.StartsWith(GetCloudHubUrl(true), StringComparison.InvariantCultureIgnoreCase); }
            // Acts only when HubUrl is already a cloud address and is ignored otherwise. It
            // replaces the whole URL with the chosen base address, dropping any path after it.
            // Because it goes through the HubUrl setter, both derived properties are announced.
            set
            {
                if (IsCloudHub)
                {
                    HubUrl = GetCloudHubUrl(value);
                }
            }
        }

        /// <summary>
        /// Defaults to 1.0.0.0.0. CloneOverride does not copy it and ToXml does not write it.
        /// </summary>
        public ProductVersion Version { get; set; } = new ProductVersion(1, 0, 0, 0, 0);

        public ObdenixHubInfo()
        {
            SetUnchanged();
        }

        /// <summary>
        /// Returns one of two fixed base addresses, with debug = true choosing the debug one.
        /// IsCloudHub and IsDebugHub use these as URL prefixes.
        /// </summary>
        public static string GetCloudHubUrl(bool debug = false)
        {
            return debug ? "http://203.0.113.10:16545" : "https://hub.example";
        }

        /// <summary>
        /// Copies the connection settings and three license status values. ObdenixHub, license,
        /// IsMQTTRunning, HubVersion, LicenseExpirationDate and Version keep their defaults in the
        /// clone.
        /// </summary>
        protected override object CloneOverride()
        {
            return new ObdenixHubInfo
            {
                HubUrl = HubUrl,
                UserGroupKey = UserGroupKey,
                MQTTServer = MQTTServer,
                MQTTServerPort = MQTTServerPort,
                IsMQTTSecureChannel = IsMQTTSecureChannel,
                AutoSynchronize = AutoSynchronize,
                LicenseIsValid = LicenseIsValid,
                LicenseType = LicenseType,
                LicenseDaysToExpiration = LicenseDaysToExpiration
            };
        }

        /// <summary>
        /// Adds nothing to messages, so hub settings produce no validation results.
        /// </summary>
        public override void Validate(ValidationResultCollection messages)
        {
        }

        /// <summary>
        /// Writes one ObdenixHubInfo element with six children and no license or status data. The
        /// port uses the invariant culture. The booleans come out as "True" or "False" from
        /// bool.ToString.
        /// </summary>
        public void ToXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("ObdenixHubInfo");
            writer.WriteElementString("HubUrl", HubUrl);
            writer.WriteElementString("UserGroupKey", CryptoBase.EncryptText(UserGroupKey));
            writer.WriteElementString("MQTTServer", MQTTServer);
            writer.WriteElementString("MQTTServerPort", MQTTServerPort.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("IsMQTTSecureChannel", IsMQTTSecureChannel.ToString());
            writer.WriteElementString("AutoSynchronize", AutoSynchronize.ToString());
            writer.WriteEndElement();
        }

        public bool EqualsOrEmpty(ObdenixHubInfo hubInfo)
        {
            // A blank instance has null strings, port 0 and no secure channel, and Equals treats
            // null, empty and whitespace alike. So an instance with only blank or whitespace text
            // and those defaults returns true whatever hubInfo is; otherwise the result is
            // Equals(hubInfo).
            return new ObdenixHubInfo().Equals(this) || Equals(hubInfo);
        }

        /// <summary>
        /// Compares HubUrl, MQTTServer and UserGroupKey after trimming, ignoring case, with null
        /// read as empty. It then compares the port and secure-channel flag exactly. For example, "
        /// HUB.X " matches "hub.x". AutoSynchronize and all license fields do not affect the
        /// result.
        /// </summary>
        public bool Equals(ObdenixHubInfo hubInfo)
        {
            if (hubInfo == null)
            {
                return false;
            }

            if (ReferenceEquals(this, hubInfo))
            {
                return true;
            }

            if ((HubUrl ?? "").Trim().Equals((hubInfo.HubUrl ?? "").Trim(), StringComparison.OrdinalIgnoreCase) &&
                (MQTTServer ?? "").Trim().Equals((hubInfo.MQTTServer ?? "").Trim(), StringComparison.OrdinalIgnoreCase) &&
                (UserGroupKey ?? "").Trim().Equals((hubInfo.UserGroupKey ?? "").Trim(), StringComparison.OrdinalIgnoreCase))
            {
                if (MQTTServerPort.Equals(hubInfo.MQTTServerPort) && IsMQTTSecureChannel.Equals(hubInfo.IsMQTTSecureChannel))
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Carries hub status values: MQTT settings, whether MQTT runs, and license data. It holds no
    /// URL or key, and its LicenseType is a plain int rather than HubLicenseType.
    /// </summary>
    public class ObdenixHubInfoResponse : NotifyableObject
    {
        private string _mqttServer;
        private int _mqttServerPort;
        private bool _isMQTTSecureChannel;
        private bool _IsMqttRunning;
        private bool _licenseIsValid;
        private int _licenseType;
        private string _hubVersion;
        private string _licenseExpirationDate;
        private int _licenseDaysToExpiration;

        public string MQTTServer
        {
            get { return this._mqttServer; }
            set { this.SetProperty(value, ref this._mqttServer); }
        }

        public int MQTTServerPort
        {
            get { return this._mqttServerPort; }
            set { this.SetProperty(value, ref this._mqttServerPort); }
        }

        public bool IsMQTTRunning
        {
            get { return this._IsMqttRunning; }
            set { this.SetProperty(value, ref this._IsMqttRunning); }
        }

        public bool IsMQTTSecureChannel
        {
            get { return this._isMQTTSecureChannel; }
            set { this.SetProperty(value, ref this._isMQTTSecureChannel); }
        }

        public bool LicenseIsValid
        {
            get => _licenseIsValid;
            set => SetProperty(value, ref _licenseIsValid);
        }

        public int LicenseType
        {
            get => _licenseType;
            set => SetProperty(value, ref _licenseType);
        }

        public string HubVersion
        {
            get => _hubVersion;
            set => SetProperty(value, ref _hubVersion);
        }

        public string LicenseExpirationDate
        {
            get => _licenseExpirationDate;
            set => SetProperty(value, ref _licenseExpirationDate);
        }

        public int LicenseDaysToExpiration
        {
            get => _licenseDaysToExpiration;
            set => SetProperty(value, ref _licenseDaysToExpiration);
        }
    }

    /// <summary>
    /// Base for resources stored at a cloud provider, identified by a provider-side id that starts
    /// out empty.
    /// </summary>
    abstract class CloudResourceInfo : ReloadableResourceInfo
    {
        private string _cloudResourceIdentifier;

        public string CloudResourceIndentifier
        {
            get => _cloudResourceIdentifier;
            set
            {
                // A null value is stored as empty, so GetSourceValue and the Source attribute
                // never get null from here. The notice names "CloudResourceIdentifier", and the
                // next line also raises the property's own spelling, so listeners see both names.
                SetProperty(value ?? string.Empty, ref _cloudResourceIdentifier, "CloudResourceIdentifier");
                RaisePropertyChanged(nameof(CloudResourceIndentifier));
            }
        }
        public CloudResourceInfo() : base()
        {
            CloudResourceIndentifier = string.Empty;
            // Announces a change under the name "Resource" once the identifier has been set.
            RaisePropertyChanged("Resource");
        }

        protected override object CloneProperties(object clone)
        {
            // The action passed to As copies the identifier onto the clone, and the result goes on
            // to the base CloneProperties for the remaining values.
            return base.CloneProperties(clone.As<CloudResourceInfo>(c =>
            {
                c.CloudResourceIndentifier = this.CloudResourceIndentifier;
            }));
        }
        public override string GetSourceValue()
        {
            return CloudResourceIndentifier;
        }
        public override void ToXml(XmlTextWriter writer)
        {
            base.ToXml(writer);
            // Source is written after the base output here, but before it in ToXmlElement.
            writer.WriteAttributeString("Source", CloudResourceIndentifier);
        }

        public override void ToXmlElement(XmlTextWriter writer)
        {
            // Written before base.ToXmlElement so Source sits on the element the subclass just
            // opened. XmlTextWriter does not accept an attribute once element content has been
            // written.
            writer.WriteAttributeString("Source", CloudResourceIndentifier);
            base.ToXmlElement(writer);
        }
    }

    /// <summary>
    /// Stores only ConnectionId. Connection is looked up in the package's connection collection on
    /// every read.
    /// </summary>
    public abstract class ConnectionResourceInfo : ResourceInfo
    {
        private string _connectionId;

        [JsonIgnore]
        public global::Obdenix.Designer.ConnectionManager.ConnectionInfo Connection
        {
            get
            {
                // An empty id gives null. A missing package or collection also yields null through
                // the null-conditional chain.
                if (!string.IsNullOrEmpty(this.ConnectionId))
                {
                    return ObdenixProject.Package?.Connections?[this.ConnectionId];
                }
                else
                {
                    return null;
                }
            }

            set
            {
                // A connection without an id gets one derived from FileName, stored both here and
                // on the connection, and is then added. A connection with an id is adopted and
                // added or updated. A null value clears the id. ConnectionId is set before the
                // collection is touched, so its setter checks the old id first.
                var connections = ObdenixProject.Package?.Connections;
                if (value != null && string.IsNullOrEmpty(value.Id))
                {
                    this.ConnectionId = ConnectionInfoCollection.CreateUniqueIdFromString(this.FileName);

                    value.Id = this.ConnectionId;

                    connections?.AddOrUpdateConnection(value);
                }
                else if (value != null && !string.IsNullOrEmpty(value.Id))
                {
                    this.ConnectionId = value.Id;

                    connections?.AddOrUpdateConnection(value);
                }
                else
                {
                    this.ConnectionId = string.Empty;
                }
            }
        }

        public string ConnectionId
        {
            get => this._connectionId;
            set
            {
                // Nothing is removed on the first assignment from an unset id.
                if (!string.IsNullOrEmpty(this._connectionId)) //no initial assignment
                {
                    // The old connection is removed only if a package with connections is open, at
                    // most one data source refers to it, and the new id differs. For example, if
                    // id "A" is used only by this resource and changes to "B", connection "A" is
                    // dropped.
                    if (MainWindow.Current?.ViewModel?.Package?.Connections != null &&
                        Helpers.ConnectionManagerHelper.GetDatasourceReferences(this._connectionId).Count <= 1 &&
                        !value.Equals(this._connectionId))
                    {
                        MainWindow.Current.ViewModel.Package.Connections.RemoveConnection(this._connectionId);
                    }
                }
                this._connectionId = value;
            }
        }

        public ConnectionResourceInfo() : base()
        {
            // The backing field is still null here, so the removal branch in the setter is
            // skipped.
            ConnectionId = string.Empty;
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<ConnectionResourceInfo>(c =>
            {
                // The clone's id starts empty, so this assignment never triggers a removal.
                c.ConnectionId = this.ConnectionId;
            }));
        }

        public void ToXml(XmlTextWriter writer, Action fallbackAction)
        {
            // Wraps the caller's action in the callback given to base.ToXml. The ConnectionId
            // attribute, when set, is written before anything the caller's action adds.
            base.ToXml(writer, () =>
            {
                if (this.ConnectionId.IsNotNullOrEmpty())
                {
                    writer.WriteAttributeString("ConnectionId", ConnectionId);
                }
                fallbackAction();
            });
        }

        public override void ToXmlElement(XmlTextWriter writer)
        {
            base.ToXmlElement(writer);
            // Adds ConnectionId only when non-empty, after whatever base.ToXmlElement wrote.
            if (this.ConnectionId.IsNotNullOrEmpty())
            {
                writer.WriteAttributeString("ConnectionId", ConnectionId);
            }
        }
    }
}
