using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Newtonsoft.Json;
using Obdenix.Common;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.AzureServiceBus;
using Obdenix.Designer.Core.Edge;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Json;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// An Obdenix Edge as the Designer knows it: how to reach it (name or IP address, data port,
    /// credentials), what it last reported (edge id, service versions, cloud settings) and its state
    /// in the edge management. It is kept in the user settings (GetValues/SetValues) and written
    /// into the edge lists of a package (ToXml), which the runtime reads back.
    /// </summary>
    public class ObdenixEdgeDevice : IoTDevice, IEquatable<ObdenixEdgeDevice>
    {
        private readonly List<ObdenixDeviceConnectionTypes> _combinedConnectionTypes = new List<ObdenixDeviceConnectionTypes>();
        private int _isRetrieveEdgeInfoRunning;
        private ObdenixEdgeType _edgeType;
        private string _edgeId;
        private string _username;
        private string _password;
        private string _cloudHubUrl;
        private bool? _useIpAddress;
        private int? _port;
        private ObdenixDeviceStates _state;
        private string _message;
        private string _group;
        private string _groupOrder;
        private string _edgeServiceVersion;
        private string _managementServiceVersion;
        private string _webServiceVersion;
        private bool _cloudConnectionEnabled;

        public ObdenixEdgeDevice()
        {
            State = ObdenixDeviceStates.Unloaded;
        }

        /// <summary>
        /// A simulated edge: reached at the given address and data port, with no edge behind it to
        /// ask for its details.
        /// </summary>
        public ObdenixEdgeDevice(string address, int port, ObdenixEdgeType edgeType) : this()
        {
            if (System.Net.IPAddress.TryParse(address, out _))
            {
                IPAddress = address;
                UseIpAddress = true;
            }
            else
            {
                Name = address;
                UseIpAddress = false;
            }

            Port = port;
            EdgeType = edgeType;
        }

        public ObdenixEdgeType EdgeType
        {
            get => _edgeType;
            set => SetProperty(value, ref _edgeType);
        }

        public string EdgeId
        {
            get => _edgeId;
            set => SetProperty(value, ref _edgeId);
        }

        [JsonConverter(typeof(PasswordJsonConverter))]
        public string Username
        {
            get => _username;
            set => SetProperty(value, ref _username);
        }

        [JsonConverter(typeof(PasswordJsonConverter))]
        public string Password
        {
            get => _password;
            set => SetProperty(value, ref _password);
        }

        /// <summary>The HUB the edge's cloud connection goes to.</summary>
        public string CloudHubUrl
        {
            get => _cloudHubUrl;
            set => SetProperty(value, ref _cloudHubUrl);
        }

        /// <summary>True: reach the edge by its IP address; false: by its name; null: the name when known.</summary>
        public bool? UseIpAddress
        {
            get => _useIpAddress;
            set => SetProperty(value, ref _useIpAddress);
        }

        /// <summary>The data port; set only for simulated edges, otherwise the edge kind's default is used.</summary>
        public int? Port
        {
            get => _port;
            set => SetProperty(value, ref _port);
        }

        /// <summary>The address the edge is reached by.</summary>
        [JsonIgnore]
        public string Identifier => UseIpAddress == true || string.IsNullOrEmpty(Name) ? IPAddress : Name;

        /// <summary>The host name, under the name the runtime's edge lists use for it.</summary>
        public string Hostname
        {
            get => Name;
            set => Name = value;
        }

        [JsonIgnore]
        public ObdenixDeviceStates State
        {
            get => _state;
            set => SetProperty(value, ref _state);
        }

        [JsonIgnore]
        public string Message
        {
            get => _message;
            set => SetProperty(value, ref _message);
        }

        public new string Group
        {
            get => _group.IsNullOrEmpty() ? "Default" : _group;
            set => SetProperty(value, ref _group);
        }

        public string GroupOrder
        {
            get => _groupOrder;
            set => SetProperty(value, ref _groupOrder);
        }

        public string EdgeServiceVersion
        {
            get => _edgeServiceVersion;
            set => SetProperty(value, ref _edgeServiceVersion);
        }

        public string ManagementServiceVersion
        {
            get => _managementServiceVersion;
            set => SetProperty(value, ref _managementServiceVersion);
        }

        public string WebServiceVersion
        {
            get => _webServiceVersion;
            set => SetProperty(value, ref _webServiceVersion);
        }

        public bool CloudConnectionEnabled
        {
            get => _cloudConnectionEnabled;
            set => SetProperty(value, ref _cloudConnectionEnabled);
        }

        /// <summary>
        /// The channel the edge answered on in the last query: the direct one first, unless the
        /// cloud connection is preferred; Unknown when none answered. A simulated edge is reached
        /// over its data port only.
        /// </summary>
        [JsonIgnore]
        public ObdenixDeviceConnectionTypes MainConnectionType
        {
            get
            {
                if (Port.HasValue)
                    return ObdenixDeviceConnectionTypes.Tcp;

                var preferred = SettingsHelper.ReadPreferCloudConnection()
                    ? new[] { ObdenixDeviceConnectionTypes.AzureServiceBus, ObdenixDeviceConnectionTypes.Http }
                    : new[] { ObdenixDeviceConnectionTypes.Http, ObdenixDeviceConnectionTypes.AzureServiceBus };

                lock (_combinedConnectionTypes)
                {
                    foreach (var connectionType in preferred)
                    {
                        if (_combinedConnectionTypes.Contains(connectionType))
                            return connectionType;
                    }
                }

                return ObdenixDeviceConnectionTypes.Unknown;
            }
        }

        /// <summary>The name a simulated edge is listed under, e.g. "Simulated (192.168.0.5:40406)".</summary>
        public string GetSimulatedName()
        {
            return ResourcesHelper.GetValue("ObdenixEdgeDevice_Simulated_0_1_", Identifier, Port);
        }

        /// <summary>
        /// Starts a query unless one is still running for this edge; the management dialog's timer
        /// calls it every few seconds for every edge.
        /// </summary>
        public async Task StartRetrieveEdgeInfoAsync(ObdenixHubInfo hubInfo, CancellationToken cancellationToken)
        {
            if (Interlocked.CompareExchange(ref _isRetrieveEdgeInfoRunning, 1, 0) != 0)
                return;

            try
            {
                await RetrieveEdgeInfoAsync(hubInfo, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                Interlocked.Exchange(ref _isRetrieveEdgeInfoRunning, 0);
            }
        }

        /// <summary>
        /// Asks the edge for its details, directly and, with a HUB and a cloud id, through the
        /// cloud, and sets State and Message from the outcome. It does not throw; a failure ends in
        /// the Failed or AccessDenied state.
        /// </summary>
        public async Task RetrieveEdgeInfoAsync(ObdenixHubInfo hubInfo, CancellationToken cancellationToken, ObdenixDeviceConnectionTypes useConnectionType = ObdenixDeviceConnectionTypes.Unknown)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (State == ObdenixDeviceStates.Running)
                {
                    State = ObdenixDeviceStates.ResponseAwaited;
                }
                else if (State != ObdenixDeviceStates.ResponseAwaited)
                {
                    State = ObdenixDeviceStates.Querying;
                    Message = ResourcesHelper.GetValue("ObdenixEdgeDevice_QueryingObdenixEdge");
                }

                // A simulated edge has nothing to ask: it counts as running when its data port
                // answers.
                if (Port.HasValue)
                {
                    await RetrieveSimulatedEdgeStateAsync(cancellationToken).ConfigureAwait(false);
                    return;
                }

                ObdenixEdgeConnectionResult directResult = null;
                ObdenixEdgeConnectionResult cloudResult = null;

                var useDirect = useConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus;
                var useCloud = hubInfo != null && !string.IsNullOrEmpty(CloudId) &&
                               (useConnectionType == ObdenixDeviceConnectionTypes.Unknown || useConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus);
                var cloudFirst = useCloud && SettingsHelper.ReadPreferCloudConnection();

                if (cloudFirst)
                    cloudResult = await RetrieveCloudEdgeInfoAsync(hubInfo, cancellationToken).ConfigureAwait(false);

                if (useDirect && cloudResult?.IsSuccess != true)
                    directResult = await RetrieveHttpEdgeInfoAsync(cancellationToken).ConfigureAwait(false);

                if (useCloud && !cloudFirst && directResult?.IsSuccess != true)
                    cloudResult = await RetrieveCloudEdgeInfoAsync(hubInfo, cancellationToken).ConfigureAwait(false);

                var success = cloudResult?.IsSuccess == true ? cloudResult : directResult?.IsSuccess == true ? directResult : null;
                if (success != null)
                {
                    SetValuesFromDescription(success.Content as ObdenixEdgeDescription);
                    return;
                }

                // The direct channel's failure is reported before the cloud's.
                var failure = directResult ?? cloudResult;
                if (failure == null)
                    throw new MessageException(ResourcesHelper.GetValue("ObdenixEdgeDevice_AllConnectionAttemptsFailed"));

                SetValuesOrThrowFromFailedConnectionResult(failure);
            }
            catch (OperationCanceledException)
            {
                State = ObdenixDeviceStates.Failed;
                Message = ResourcesHelper.GetValue("ObdenixEdgeDevice_ConnectionFailedPleaseCheckTheIPAddressOrHostname");
            }
            catch (IoTDeviceUnauthorizedException)
            {
                State = ObdenixDeviceStates.AccessDenied;
                Message = ResourcesHelper.GetValue("ObdenixEdgeDevice_AccessDenied_");
            }
            catch (Exception ex)
            {
                State = ObdenixDeviceStates.Failed;

                while (ex.InnerException != null)
                    ex = ex.InnerException;

                Message = ex.Message ?? string.Empty;
            }
        }

        /// <summary>
        /// Reads the edge's cloud settings (enabled, cloud id, HUB URL); over the cloud itself the
        /// edge does not give them, and the known values stay.
        /// </summary>
        public async Task RetrieveCloudInfoAsync(CancellationToken cancellationToken)
        {
            if (EdgeType == ObdenixEdgeType.Edge1)
            {
                CloudConnectionEnabled = false;
                return;
            }

            var description = await EdgeHelper.GetEdgeCloudConnectionInfoAsync(this, cancellationToken).ConfigureAwait(false);
            if (description == null)
                return;

            CloudConnectionEnabled = description.CloudConnectionEnabled;
            if (!string.IsNullOrEmpty(description.CloudId))
                CloudId = description.CloudId;
            CloudHubUrl = description.CloudHubUrl;
        }

        /// <summary>Points the edge's cloud connection at another HUB and keeps the URL on success.</summary>
        public async Task SetCloudHubUrlAsync(string url, CancellationToken cancellationToken)
        {
            await EdgeHelper.SetCloudHubUrlAsync(this, url, cancellationToken).ConfigureAwait(false);
            CloudHubUrl = url;
        }

        public Task RestartDeviceAsync(CancellationToken cancellationToken)
        {
            return EdgeHelper.RestartDeviceAsync(this, cancellationToken);
        }

        public Task ShutdownDeviceAsync(CancellationToken cancellationToken)
        {
            return EdgeHelper.ShutdownDeviceAsync(this, cancellationToken);
        }

        private async Task<ObdenixEdgeConnectionResult> RetrieveHttpEdgeInfoAsync(CancellationToken cancellationToken)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(Identifier))
                    return new ObdenixEdgeConnectionResult(ObdenixDeviceStates.Failed, ResourcesHelper.GetValue("ObdenixEdgeDevice_ObdenixEdgeDataIsNotValid"));

                var description = await EdgeHelper.GetEdgeInfoAsync(this, UseIpAddress, cancellationToken, true).ConfigureAwait(false);
                if (description == null && EdgeType == ObdenixEdgeType.Unknown)
                {
                    // An edge of the first generation has no management info: it is known by its
                    // network identifiers, which also tell its kind.
                    var edge1 = await EdgeHelper.GetEdge1NetworkIdentifiersAsync(Identifier, Username, Password, cancellationToken).ConfigureAwait(false);
                    if (edge1 != null)
                    {
                        EdgeType = edge1.EdgeType;
                        description = await EdgeHelper.GetEdgeInfoAsync(this, UseIpAddress, cancellationToken, true).ConfigureAwait(false);
                    }
                }

                if (description == null)
                {
                    RemoveConnectionType(ObdenixDeviceConnectionTypes.Http);
                    return new ObdenixEdgeConnectionResult(ObdenixDeviceStates.Failed, ResourcesHelper.GetValue("ObdenixEdgeDevice_TheObdenixEdgeIsNotReachable_"));
                }

                AddConnectionType(ObdenixDeviceConnectionTypes.Http);
                return new ObdenixEdgeConnectionResult(description);
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                throw;
            }
            catch (IoTDeviceUnauthorizedException)
            {
                RemoveConnectionType(ObdenixDeviceConnectionTypes.Http);
                return new ObdenixEdgeConnectionResult(ObdenixDeviceStates.AccessDenied, ResourcesHelper.GetValue("ObdenixEdgeDevice_InvalidCredentials"));
            }
            catch (Exception ex)
            {
                RemoveConnectionType(ObdenixDeviceConnectionTypes.Http);
                return new ObdenixEdgeConnectionResult(ex);
            }
        }

        private async Task<ObdenixEdgeConnectionResult> RetrieveCloudEdgeInfoAsync(ObdenixHubInfo hubInfo, CancellationToken cancellationToken)
        {
            try
            {
                if (!await MessageBrokerService.CheckTopicConnectionAsync(this, hubInfo).ConfigureAwait(false))
                {
                    RemoveConnectionType(ObdenixDeviceConnectionTypes.AzureServiceBus);
                    return new ObdenixEdgeConnectionResult(ObdenixDeviceStates.Failed, ResourcesHelper.GetValue("ObdenixEdgeDevice_CloudConnectionFailedPleaseCheckTheCloudId"));
                }

                // The cloud requests below go on this channel.
                AddConnectionType(ObdenixDeviceConnectionTypes.AzureServiceBus);
                var description = await EdgeHelper.GetEdgeInfoAsync(this, UseIpAddress, cancellationToken, true, true).ConfigureAwait(false);
                if (description == null)
                {
                    RemoveConnectionType(ObdenixDeviceConnectionTypes.AzureServiceBus);
                    return new ObdenixEdgeConnectionResult(ObdenixDeviceStates.Failed, ResourcesHelper.GetValue("ObdenixEdgeDevice_PbEdgeCouldNotBeFound"));
                }

                return new ObdenixEdgeConnectionResult(description);
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception ex)
            {
                RemoveConnectionType(ObdenixDeviceConnectionTypes.AzureServiceBus);
                return new ObdenixEdgeConnectionResult(ex);
            }
        }

        private async Task RetrieveSimulatedEdgeStateAsync(CancellationToken cancellationToken)
        {
            using (var client = new System.Net.Sockets.TcpClient())
            {
                var connect = client.ConnectAsync(Identifier, Port.Value);
                var finished = await Task.WhenAny(connect, Task.Delay(5000, cancellationToken)).ConfigureAwait(false);
                cancellationToken.ThrowIfCancellationRequested();

                if (finished == connect && !connect.IsFaulted && client.Connected)
                {
                    State = ObdenixDeviceStates.Running;
                    Message = ResourcesHelper.GetValue("_General_BoxIsUpAndRunning");
                }
                else
                {
                    State = ObdenixDeviceStates.Failed;
                    Message = ResourcesHelper.GetValue("ObdenixEdgeDevice_TheObdenixEdgeIsNotReachable_");
                }
            }
        }

        private void SetValuesFromDescription(ObdenixEdgeDescription description)
        {
            if (description == null)
                return;

            if (description.EdgeType != ObdenixEdgeType.Unknown)
                EdgeType = description.EdgeType;
            if (!string.IsNullOrEmpty(description.EdgeId))
                EdgeId = description.EdgeId;
            if (!string.IsNullOrEmpty(description.HostName))
                Name = description.HostName;

            EdgeServiceVersion = description.EdgeServiceVersion;
            ManagementServiceVersion = description.ManagementServiceVersion;
            WebServiceVersion = description.WebServiceVersion;

            State = ObdenixDeviceStates.Running;
            Message = ResourcesHelper.GetValue("_General_BoxIsUpAndRunning");
        }

        private void SetValuesOrThrowFromFailedConnectionResult(ObdenixEdgeConnectionResult connectionResult)
        {
            if (connectionResult.Content is ObdenixEdgeConnectionResult.FailureContent failureContent)
            {
                Message = failureContent.Message;
                State = failureContent.State;
            }
            else if (connectionResult.Content is Exception exception)
            {
                throw exception;
            }
            else
            {
                State = ObdenixDeviceStates.Failed;
                Message = ResourcesHelper.GetValue("ObdenixEdgeDevice_ConnectionFailed");
            }
        }

        private void AddConnectionType(ObdenixDeviceConnectionTypes connectionType)
        {
            lock (_combinedConnectionTypes)
            {
                if (!_combinedConnectionTypes.Contains(connectionType))
                    _combinedConnectionTypes.Add(connectionType);
            }

            RaisePropertyChanged(nameof(MainConnectionType));
        }

        private void RemoveConnectionType(ObdenixDeviceConnectionTypes connectionType)
        {
            lock (_combinedConnectionTypes)
            {
                _combinedConnectionTypes.Remove(connectionType);
            }

            RaisePropertyChanged(nameof(MainConnectionType));
        }

        /// <summary>
        /// The stored form in the user settings. The position of each value is the format that
        /// SetValues reads: new fields go at the end.
        /// </summary>
        public string[] GetValues()
        {
            return new[]
            {
                Name, IPAddress, Username, CryptoBase.EncryptText(Password), EdgeType.ToString(), EdgeId,
                Port?.ToString(), UseIpAddress?.ToString(), _group, GroupOrder, CloudId, CloudHubUrl,
                EdgeServiceVersion, ManagementServiceVersion, WebServiceVersion, CloudConnectionEnabled.ToString(),
                IsHubSynchronized.ToString()
            };
        }

        /// <summary>Reads what GetValues stored; shorter arrays leave the missing fields as they are.</summary>
        public void SetValues(string[] values)
        {
            if (values == null)
                return;

            string At(int index) => values.Length > index ? values[index] : null;

            if (values.Length > 0) Name = NullIfEmpty(At(0));
            if (values.Length > 1) IPAddress = NullIfEmpty(At(1));
            if (values.Length > 2) Username = At(2);
            if (values.Length > 3) Password = CryptoBase.DecryptText(At(3));
            if (values.Length > 4) EdgeType = Enum.TryParse(At(4), out ObdenixEdgeType edgeType) ? edgeType : ObdenixEdgeType.Unknown;
            if (values.Length > 5) EdgeId = At(5);
            if (values.Length > 6) Port = int.TryParse(At(6), out var port) ? port : (int?)null;
            if (values.Length > 7) UseIpAddress = bool.TryParse(At(7), out var useIpAddress) ? useIpAddress : (bool?)null;
            if (values.Length > 8) Group = NullIfEmpty(At(8));
            if (values.Length > 9) GroupOrder = At(9);
            if (values.Length > 10) CloudId = NullIfEmpty(At(10));
            if (values.Length > 11) CloudHubUrl = NullIfEmpty(At(11));
            if (values.Length > 12) EdgeServiceVersion = At(12);
            if (values.Length > 13) ManagementServiceVersion = At(13);
            if (values.Length > 14) WebServiceVersion = At(14);
            if (values.Length > 15) CloudConnectionEnabled = bool.TryParse(At(15), out var cloudEnabled) && cloudEnabled;
            if (values.Length > 16) IsHubSynchronized = bool.TryParse(At(16), out var hubSynchronized) && hubSynchronized;
        }

        private static string NullIfEmpty(string value) => string.IsNullOrEmpty(value) ? null : value;

        /// <summary>
        /// Writes the device into an edge mapping of a package, in the elements the runtime's edge
        /// list reads (the password encrypted, the data port as "DataPort").
        /// </summary>
        public void ToXml(XmlTextWriter writer)
        {
            writer.WriteElementString(nameof(EdgeType), EdgeType.ToString());
            writer.WriteElementString(nameof(EdgeId), EdgeId ?? string.Empty);
            writer.WriteElementString(nameof(Hostname), Name ?? string.Empty);
            writer.WriteElementString(nameof(IPAddress), IPAddress ?? string.Empty);
            writer.WriteElementString(nameof(Username), Username ?? string.Empty);
            writer.WriteElementString(nameof(Password), CryptoBase.EncryptText(Password));
            writer.WriteElementString(nameof(UseIpAddress), UseIpAddress?.ToString() ?? string.Empty);
            if (Port.HasValue)
                writer.WriteElementString("DataPort", Port.Value.ToString());
        }

        protected override object CloneOverride()
        {
            return new ObdenixEdgeDevice();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<ObdenixEdgeDevice>(c =>
            {
                c.EdgeType = EdgeType;
                c.EdgeId = EdgeId;
                c.Username = Username;
                c.Password = Password;
                c.CloudHubUrl = CloudHubUrl;
                c.UseIpAddress = UseIpAddress;
                c.Port = Port;
                c.State = State;
                c.Message = Message;
                c._group = _group;
                c.GroupOrder = GroupOrder;
                c.EdgeServiceVersion = EdgeServiceVersion;
                c.ManagementServiceVersion = ManagementServiceVersion;
                c.WebServiceVersion = WebServiceVersion;
                c.CloudConnectionEnabled = CloudConnectionEnabled;
            }));
        }

        public bool Equals(ObdenixEdgeDevice other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            return base.Equals(other);
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((ObdenixEdgeDevice)obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
