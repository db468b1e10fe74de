/*
 * Models one device: its connection settings, credentials, tokens and the runtime details the
 * device reports, with every property raising change notifications through SetProperty. GetValues
 * and SetValues flatten the state to, and restore it from, a positional string array and encrypt
 * the secret fields. FullRetrieveRuntimeInfoAsync queries the device over HTTP and, when hub info
 * and a CloudId exist, over the message broker at the same time. Whichever channel succeeds first
 * loads the description through SetValuesFromDescriptionAsync, and the preference setting decides
 * which channel is awaited first and which one is cancelled. Every HTTP request gets its header
 * from GetAuthorizationHeaderValueAsync, which picks a hub bearer token, a device-user token or
 * Basic credentials.
 */
using Obdenix.Common.AzureServiceBus.Exceptions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common;
using Obdenix.Common.Core.Versioning;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Helpers;
using Obdenix.Common.Network.Http;
using Obdenix.Designer.AzureServiceBus;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.ObdenixHUB;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Json;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Equality is also implemented through IEquatable, but it defers entirely to the base class,
    /// so the fields declared here never decide whether two devices are equal.
    /// </summary>
    public class ObdenixDevice : IoTDevice, IEquatable<ObdenixDevice>
    {
        /// <summary>
        /// Resolved once from the resources, when the type is first initialized, rather than on
        /// each access.
        /// </summary>
        public static readonly string RuntimeNotInstalledMessage = ResourcesHelper.GetValue("ObdeNixDevice_ObdenixRuntimeIsNotInstalled");

        /// <summary>
        /// Acts as a run flag for StartRetrieveRuntimeInfoAsync: 1 while a retrieval is in
        /// progress, 0 otherwise. It is an int because Interlocked.Exchange swaps it atomically.
        /// </summary>
        private int _isRetreiveRuntimeInformationRunning;
        /// <summary>
        /// Holds the channels whose last query succeeded. Query tasks add and remove entries, and
        /// MainConnectionType reads it. The constructor creates it, and nothing else here checks it
        /// for null.
        /// </summary>
        private List<ObdenixDeviceConnectionTypes> _combinedConnectionTypes;
        private string _username;
        private string _password;
        private ObdenixDeviceStates _state;
        private string _message;
        private string _screenSize;
        private string _runtimeVersion;
        private string _initialRuntimeVersion;
        private string _branchName;
        private string _physicalAddresses;
        private string _defaultId;
        private string _group;
        private string _groupOrder;
        private string _architecture;
        private string _boxId;
        /// <summary>
        /// Stores the text "true" once the device's BoxId has been adopted from a description.
        /// After that, SetValuesFromDescriptionAsync no longer overwrites BoxId.
        /// </summary>
        private string _isBoxIdRetrieved;
        /// <summary>
        /// Holds the text "true", "false" or null; Address parses it to choose between IPAddress
        /// and Name.
        /// </summary>
        private string _useIPAddress;
        private string _unsecureChannelDenied;
        private string _isWindowsAdminUser;
        private ObdenixDescription[] _obdeNixs;
        private DateTime _lastPasswordPrompt;
        private string _hubDbId;
        private string _runOnBox;
        private bool _isHubAuthTrusted;
        private string _accessToken;
        private DateTime? _validUntil;
        private string _refreshToken;
        private DateTime? _refreshTokenValidUntil;
        private Role _deviceUserRole = new Role();
        private string _deviceUserAccessToken;
        private DateTime? _deviceUserAccessTokenValidUntil;
        private ObdenixHubBoxJoinState _obdenixHubBoxJoinState;
        private string _hubTrustedUnauthorizedReasonMessage;
        /// <summary>
        /// Collects the hub-trust reason during one retrieval. It is reset to empty at the start of
        /// the run and copied to the public property in its finally block, so a run that finds no
        /// reason clears the old message.
        /// </summary>
        private string _hubTrustedUnauthorizedReasonMessageTemp;
        /// <summary>
        /// Has one slot and is only taken with a zero timeout, so a second caller skips the token
        /// refresh instead of waiting for it.
        /// </summary>
        readonly SemaphoreSlim _deviceUserTokenSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Never serialized. It is assigned only in SetValuesFromDescriptionAsync, through the
        /// private setter.
        /// </summary>
        [JsonIgnore]
        public Role DeviceUserRole
        {
            get { return _deviceUserRole; }
            private set { SetProperty(value, ref _deviceUserRole); }
        }

        [JsonConverter(typeof(PasswordJsonConverter))]
        public string Username
        {
            get { return _username; }
            set { SetProperty(value, ref _username); }
        }

        [JsonConverter(typeof(PasswordJsonConverter))]
        public string Password
        {
            get { return _password; }
            set { SetProperty(value, ref _password); }
        }

        public bool IsHubAuthTrusted
        {
            get => _isHubAuthTrusted;
            set
            {
                SetProperty(value, ref _isHubAuthTrusted);
            }
        }

        /// <summary>
        /// Returns the reason message for why the user is not trusted.
        /// When user is not trusted, this message is prompted to user.
        /// </summary>
        public string HubTrustedUnauthorizedReasonMessage
        {
            get => _hubTrustedUnauthorizedReasonMessage;
            set
            {
                SetProperty(value, ref _hubTrustedUnauthorizedReasonMessage);
            }
        }

        public ObdenixHubBoxJoinState ObdenixHubBoxJoinState
        {
            get => _obdenixHubBoxJoinState;
            set
            {
                SetProperty(value, ref _obdenixHubBoxJoinState);
            }
        }

        [JsonConverter(typeof(PasswordJsonConverter))]
        public string AccessToken
        {
            get => _accessToken;
            set => SetProperty(value, ref _accessToken);
        }

        public DateTime? ValidUntil
        {
            get => _validUntil;
            set => SetProperty(value, ref _validUntil);
        }

        [JsonConverter(typeof(PasswordJsonConverter))]
        public string RefreshToken
        {
            get => _refreshToken;
            set => SetProperty(value, ref _refreshToken);
        }

        public DateTime? RefreshTokenValidUntil
        {
            get => _refreshTokenValidUntil;
            set => SetProperty(value, ref _refreshTokenValidUntil);
        }

        [JsonConverter(typeof(PasswordJsonConverter))]
        public string DeviceUserAccessToken
        {
            get => _deviceUserAccessToken;
            set => SetProperty(value, ref _deviceUserAccessToken);
        }

        public DateTime? DeviceUserAccessTokenValidUntil
        {
            get => _deviceUserAccessTokenValidUntil;
            set => SetProperty(value, ref _deviceUserAccessTokenValidUntil);
        }

        public ObdenixDeviceStates State
        {
            get { return _state; }
            set { SetProperty(value, ref _state); }
        }

        public string Message
        {
            get { return _message; }
            set { SetProperty(value, ref _message); }
        }

        public string ScreenSize
        {
            // Substitutes "n/a" for an unset value, so GetValues, CloneProperties and
            // RetrieveRuntimeInfoAsync's snapshot all read "n/a" rather than null.
            get => _screenSize.IsNullOrEmpty() ? "n/a" : _screenSize;
            set { SetProperty(value, ref _screenSize); }
        }

        public string RuntimeVersion
        {
            // Substitutes "n/a" for an unset version. EffectiveBranchName reads the backing field
            // instead, so it never sees this substitute.
            get => _runtimeVersion.IsNullOrEmpty() ? "n/a" : _runtimeVersion;
            set
            {
                SetProperty(value, ref _runtimeVersion);
                // EffectiveBranchName depends on the runtime version, so listeners are told that
                // it changed too.
                RaisePropertyChanged(nameof(EffectiveBranchName));
            }
        }

        public string InitialRuntimeVersion
        {
            get => _initialRuntimeVersion;
            set { SetProperty(value, ref _initialRuntimeVersion); }
        }

        public string BranchName
        {
            get => _branchName;
            set
            {
                SetProperty(value, ref _branchName);
                // BranchName takes priority in EffectiveBranchName, so a change here can change
                // that value as well.
                RaisePropertyChanged(nameof(EffectiveBranchName));
            }
        }

        /// <summary>
        /// An explicit branch name always wins. Otherwise the parsed runtime version decides: a
        /// nonzero DebugBuild gives "dev_master", anything else gives "master". An empty or
        /// unparsable version also gives "master". For example, with no branch and a version whose
        /// DebugBuild part is 5, the result is "dev_master".
        /// </summary>
        public string EffectiveBranchName
        {
            get
            {
                if (!string.IsNullOrEmpty(_branchName))
                    return _branchName;

                if (ProductVersion.TryParse(_runtimeVersion, out var parsedRuntimeVersion) && parsedRuntimeVersion != null)
                {
                    if (parsedRuntimeVersion.DebugBuild != 0)
                        return "dev_master";
                    return "master";
                }

                return "master";
            }
        }

        public string DefaultId
        {
            // Never returns null; an unset id reads as an empty string.
            get => _defaultId ?? string.Empty;
            set
            {
                SetProperty(value, ref _defaultId);
            }
        }

        internal ObdenixDescription[] Obdenixs
        {
            // An unset list reads as an empty array, so callers can enumerate it without a null
            // check.
            get => _obdeNixs ?? Array.Empty<ObdenixDescription>();
            set
            {
                SetProperty(value, ref _obdeNixs);
            }
        }

        public string Group
        {
            // An unset or empty group reads as "Default", and GetValues therefore stores
            // "Default".
            get => _group.IsNullOrEmpty() ? "Default" : _group;
            set { SetProperty(value, ref _group); }
        }

        public string GroupOrder
        {
            get => _groupOrder;
            set
            {
                SetProperty(value, ref _groupOrder);
            }
        }

        public string UnsecureChannelDenied
        {
            get => _unsecureChannelDenied;
            set
            {
                SetProperty(value, ref _unsecureChannelDenied);
            }
        }

        public string IsWindowsAdminUser
        {
            get => _isWindowsAdminUser;
            set
            {
                SetProperty(value, ref _isWindowsAdminUser);
            }
        }

        public string PhysicalAddresses
        {
            // Reads as an empty string when unset; Architecture below behaves the same way.
            get => _physicalAddresses ?? string.Empty;
            set { SetProperty(value, ref _physicalAddresses); }
        }

        public string Architecture
        {
            get => _architecture ?? string.Empty;
            set { SetProperty(value, ref _architecture); }
        }

        public string BoxId
        {
            get => _boxId;
            set
            {
                SetProperty(value, ref _boxId);
            }
        }

        public string IsBoxIdRetrieved
        {
            get => _isBoxIdRetrieved;
            private set { SetProperty(value, ref _isBoxIdRetrieved); }
        }

        public string UseIPAddress
        {
            get => _useIPAddress;
            private set { SetProperty(value, ref _useIPAddress); }
        }

        public DateTime LastPasswordPrompt
        {
            get => _lastPasswordPrompt;
            set { SetProperty(value, ref _lastPasswordPrompt); }
        }

        /// <summary>
        /// A UseIPAddress value that parses as a bool decides outright: true returns IPAddress and
        /// false returns Name, without the blank check used further down. When no preference is
        /// stored, a non-blank IPAddress wins, then Name, then an empty string. For example, with
        /// no preference, a blank IP and the name "box1", the result is "box1".
        /// </summary>
        public string Address
        {
            get
            {
                if (UseIPAddress != null && bool.TryParse(UseIPAddress, out var preferIpAddress))
                    return preferIpAddress ? IPAddress : Name;

                if (!IPAddress.IsNullOrWhiteSpace())
                    return IPAddress;

                return Name ?? string.Empty;
            }
        }

        /// <summary>
        /// Needs a non-blank Name or a non-null IPAddress, plus either a username or a hub access
        /// token. An IPAddress that is empty but not null passes the first check.
        /// </summary>
        public bool ValidateHttp()
        {
            if (string.IsNullOrWhiteSpace(Name) && IPAddress == null)
                return false;

            return !string.IsNullOrWhiteSpace(Username) || AccessToken != null;
        }

        /// <summary>
        /// Reads the cloud preference setting on every get, and returns the preferred channel if it
        /// is in the combined list, else the other one, else Unknown. For example, with both
        /// channels present and the preference off, it returns Http.
        /// </summary>
        [JsonIgnore]
        public ObdenixDeviceConnectionTypes MainConnectionType
        {
            get
            {
                var preferCloudConnection = SettingsHelper.ReadPreferCloudConnection();

                if (preferCloudConnection)
                {
                    if (_combinedConnectionTypes.Contains(ObdenixDeviceConnectionTypes.AzureServiceBus))
                        return ObdenixDeviceConnectionTypes.AzureServiceBus;

                    if (_combinedConnectionTypes.Contains(ObdenixDeviceConnectionTypes.Http))
                        return ObdenixDeviceConnectionTypes.Http;

                    return ObdenixDeviceConnectionTypes.Unknown;
                }
                else
                {
                    if (_combinedConnectionTypes.Contains(ObdenixDeviceConnectionTypes.Http))
                        return ObdenixDeviceConnectionTypes.Http;

                    if (_combinedConnectionTypes.Contains(ObdenixDeviceConnectionTypes.AzureServiceBus))
                        return ObdenixDeviceConnectionTypes.AzureServiceBus;

                    return ObdenixDeviceConnectionTypes.Unknown;
                }
            }
        }

        public string HubDbId
        {
            get => _hubDbId;
            set
            {
                SetProperty(value, ref _hubDbId);
            }
        }

        [JsonIgnore]
        public string HubBoxGroup { get; set; }

        public string RunOnBox
        {
            get => _runOnBox;
            set
            {
                SetProperty(value, ref _runOnBox);
            }
        }

        /// <summary>
        /// Starts in the Unloaded state and creates the connection list that MainConnectionType and
        /// the add/remove helpers rely on.
        /// </summary>
        public ObdenixDevice()
        {
            State = ObdenixDeviceStates.Unloaded;
            _combinedConnectionTypes = new List<ObdenixDeviceConnectionTypes>();
        }

        public ObdenixDevice(string boxId) : this()
        {
            // Writes the backing field directly, so no change notification is raised while the
            // object is being built.
            _boxId = boxId;
        }

        /// <summary>
        /// The array order is a storage layout, and SetValues reads it back by index, 0 through 24.
        /// A new field must be appended at the end of both methods so that shorter, older arrays
        /// still load. Secrets pass through CryptoBase.EncryptText, dates use the current culture's
        /// ToString, and unset nullable dates become null entries.
        /// </summary>
        public string[] GetValues()
        {
            return new[] { Name, IPAddress, Username, CryptoBase.EncryptText(Password), ScreenSize, RuntimeVersion, Group, BoxId, UseIPAddress, IsBoxIdRetrieved, GroupOrder, UnsecureChannelDenied, LastPasswordPrompt.ToString(), IsWindowsAdminUser, CloudId, HubDbId, RunOnBox, IsHubSynchronized.ToString(), CryptoBase.EncryptText(AccessToken), ValidUntil?.ToString(), CryptoBase.EncryptText(RefreshToken), RefreshTokenValidUntil?.ToString(), IsHubAuthTrusted.ToString(), CryptoBase.EncryptText(DeviceUserAccessToken), DeviceUserAccessTokenValidUntil?.ToString() };
        }

        /// <summary>
        /// Returns null for any text that bool.TryParse accepts, such as "False". Any other value,
        /// including null, is returned unchanged.
        /// </summary>
        private static string SanitizeStoredAddress(string value)
        {
            // A stored value that parses as a boolean is not a valid address and is discarded.
            return !bool.TryParse(value, out _) ? value : null;
        }

        /// <summary>
        /// Each index is applied only if the array is long enough, so shorter arrays restore what
        /// they contain and leave the other properties unchanged. A null array does nothing.
        /// </summary>
        public void SetValues(string[] values)
        {
            if (values == null)
                return;

            if (values.Length > 0)
                Name = values[0];
            if (values.Length > 1)
                IPAddress = SanitizeStoredAddress(values[1]);
            if (values.Length > 2)
                Username = values[2];
            if (values.Length > 3)
                Password = CryptoBase.DecryptText(values[3]);
            if (values.Length > 4)
                ScreenSize = values[4];
            if (values.Length > 5)
                RuntimeVersion = values[5];
            if (values.Length > 6)
                Group = values[6];
            if (values.Length > 7)
                BoxId = values[7];
            if (values.Length > 8)
                UseIPAddress = values[8];
            if (values.Length > 9)
                IsBoxIdRetrieved = values[9];
            if (values.Length > 10)
                GroupOrder = values[10];
            if (values.Length > 11)
                UnsecureChannelDenied = values[11];
            // An unparsable date falls back to DateTime.MinValue, while the nullable token dates
            // below fall back to null.
            if (values.Length > 12)
                LastPasswordPrompt = DateTime.TryParse(values[12], out var passwordPrompt) ? passwordPrompt : DateTime.MinValue;
            if (values.Length > 13)
                IsWindowsAdminUser = values[13];
            if (values.Length > 14)
                CloudId = values[14];
            if (values.Length > 15)
                HubDbId = values[15];
            if (values.Length > 16)
                RunOnBox = values[16];
            // Anything that is not a parsable true, including an empty or malformed entry,
            // restores as false.
            if (values.Length > 17)
                IsHubSynchronized = bool.TryParse(values[17], out var hubSynchronized) && hubSynchronized;
            if (values.Length > 18)
                AccessToken = CryptoBase.DecryptText(values[18]);
            if (values.Length > 19)
                ValidUntil = DateTime.TryParse(values[19], out var valid) ? valid : (DateTime?)null;
            if (values.Length > 20)
                RefreshToken = CryptoBase.DecryptText(values[20]);
            if (values.Length > 21)
                RefreshTokenValidUntil = DateTime.TryParse(values[21], out var refreshValid) ? refreshValid : (DateTime?)null;
            if (values.Length > 22)
                IsHubAuthTrusted = bool.TryParse(values[22], out var trusted) && trusted;
            if (values.Length > 23)
                DeviceUserAccessToken = CryptoBase.DecryptText(values[23]);
            if (values.Length > 24)
                DeviceUserAccessTokenValidUntil = DateTime.TryParse(values[24], out var deviceValid) ? deviceValid : (DateTime?)null;
        }

        /// <summary>
        /// Looks the hostname up only when Name is blank or just repeats the IP address, and only
        /// when an IP is known. Every error is logged and swallowed, including the invalid-data
        /// exception thrown above.
        /// </summary>
        public async Task RetrieveHostnameAsync(CancellationToken cancellationToken)
        {
            try
            {
                if (!ValidateHttp())
                    throw new MessageException(ResourcesHelper.GetValue("_General_ObdenixBoxDataIsNotValid_"));

                if (Name.IsNullOrWhiteSpace() || Name.Equals(IPAddress, StringComparison.InvariantCulture))
                {
                    if (!IPAddress.IsNullOrWhiteSpace())
                    {
                        var hostname = await DeviceHelper.GetHostnameAsync(this, Username, Password, cancellationToken).ConfigureAwait(false);
                        if (hostname != null)
                            Name = hostname;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// Does the reverse of RetrieveHostnameAsync: it resolves Name to an IPv4 address when a
        /// name exists but no IP does. Errors are logged and swallowed.
        /// </summary>
        public async Task RetrieveIpAddressAsync()
        {
            try
            {
                if (!ValidateHttp())
                    throw new MessageException(ResourcesHelper.GetValue("_General_ObdenixBoxDataIsNotValid_"));

                if (!Name.IsNullOrWhiteSpace() && IPAddress.IsNullOrWhiteSpace())
                {
                    var serverIpAddress = await IPv4ConnectionHelper.GetIpAddressAsync(Name).ConfigureAwait(false);
                    if (serverIpAddress != null)
                        IPAddress = serverIpAddress;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// Snapshots ScreenSize and RuntimeVersion through their getters, so "n/a" is saved for
        /// unset values. It restores both when the full retrieval returns false, which undoes any
        /// partial update made before a failure. All exceptions are swallowed.
        /// </summary>
        public async Task RetrieveRuntimeInfoAsync(ObdenixHubInfo hubInfo, CancellationToken cancellationToken, ObdenixDeviceConnectionTypes useConnectionType = ObdenixDeviceConnectionTypes.Unknown)
        {
            try
            {
                var oldScreenSize = ScreenSize;
                var oldRuntimeVersion = RuntimeVersion;

                if (!await FullRetrieveRuntimeInfoAsync(hubInfo, cancellationToken, useConnectionType))
                {
                    ScreenSize = oldScreenSize;
                    RuntimeVersion = oldRuntimeVersion;
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Returns true when a channel succeeded, when a failure result was applied to State and
        /// Message, or when it short-circuits on ResponseAwaited. It returns false after one of its
        /// catch blocks has set the State to Failed or AccessDenied. The finally block always
        /// publishes the collected hub-trust reason.
        /// </summary>
        public async Task<bool> FullRetrieveRuntimeInfoAsync(ObdenixHubInfo hubInfo, CancellationToken cancellationToken, ObdenixDeviceConnectionTypes useConnectionType = ObdenixDeviceConnectionTypes.Unknown)
        {
            _hubTrustedUnauthorizedReasonMessageTemp = string.Empty;

            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                var state = State;

                try
                {
                    // State machine: NotRunning becomes Querying and the queries start.
                    // ResponseAwaited becomes Querying and the method returns at once, with no
                    // requests. Running becomes ResponseAwaited and the queries start. Any other
                    // state, including Querying, is left as it is and the queries start, so the
                    // call after a short-circuit does real work.
                    if (state == ObdenixDeviceStates.NotRunning)
                    {
                        State = ObdenixDeviceStates.Querying;
                        Message = ResourcesHelper.GetValue("ObdenixDevice_QueryingObdenixBox");
                    }
                    else if (state == ObdenixDeviceStates.ResponseAwaited)
                    {
                        State = ObdenixDeviceStates.Querying;
                        Message = ResourcesHelper.GetValue("ObdenixDevice_QueryingObdenixBox");
                        return true;
                    }
                    else if (state == ObdenixDeviceStates.Running)
                    {
                        State = ObdenixDeviceStates.ResponseAwaited;
                    }

                    // Shared by both query tasks. Whichever successful task first sees it false
                    // loads the description; the other only records its connection type.
                    bool descriptionLoaded = false;
                    ObdenixDeviceConnectionResult httpConnectionResult = null;
                    Task httpTask = null;
                    // Each channel gets its own source linked to the caller's token, so one task
                    // can cancel the other without cancelling the caller. Adding
                    // CancellationToken.None contributes nothing to the link.
                    var httpLinkedToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, CancellationToken.None);
                    var combinedHttpToken = httpLinkedToken.Token;

                    ObdenixDeviceConnectionResult cloudConnectionResult = null;
                    Task cloudTask = null;
                    var cloudLinkedToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, CancellationToken.None);
                    var combinedCloudToken = cloudLinkedToken.Token;

                    if (useConnectionType == ObdenixDeviceConnectionTypes.Unknown || useConnectionType == ObdenixDeviceConnectionTypes.Http)
                    {
                        // The HTTP query runs unless the caller asked for the cloud channel only.
                        httpTask = Task.Run(async () =>
                        {
                            httpConnectionResult = await RetrieveHttpRuntimeInfoAsync(combinedHttpToken);
                            if (httpConnectionResult.IsSuccess)
                            {
                                AddConnectionType(ObdenixDeviceConnectionTypes.Http);

                                if (!descriptionLoaded)
                                {
                                    descriptionLoaded = true;
                                    await SetValuesFromDescriptionAsync(httpConnectionResult.Content as ObdenixDeviceDescription, combinedHttpToken).ConfigureAwait(false);
                                }

                                combinedHttpToken.ThrowIfCancellationRequested();

                                // When HTTP is preferred, a successful HTTP query cancels the
                                // cloud query and starts a broker disconnect, which is not
                                // awaited.
                                var preferCloudConnection = SettingsHelper.ReadPreferCloudConnection();
                                if (!preferCloudConnection)
                                {
                                    cloudLinkedToken.Cancel();
                                    MessageBrokerService.DisconnectDeviceAsync(this).ConfigureAwait(false);
                                }
                            }
                            else
                            {
                                RemoveConnectionType(ObdenixDeviceConnectionTypes.Http);
                            }
                        }, combinedHttpToken);
                    }

                    // The cloud query needs both hub info and a CloudId, so a device without a
                    // CloudId is only ever queried over HTTP.
                    if (hubInfo != null && !string.IsNullOrEmpty(CloudId))
                    {
                        if (useConnectionType == ObdenixDeviceConnectionTypes.Unknown || useConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
                        {
                            cloudTask = Task.Run(async () =>
                            {
                                cloudConnectionResult = await RetrieveCloudRuntimeInfoAsync(hubInfo, combinedCloudToken);
                                if (cloudConnectionResult.IsSuccess)
                                {
                                    AddConnectionType(ObdenixDeviceConnectionTypes.AzureServiceBus);

                                    if (!descriptionLoaded)
                                    {
                                        descriptionLoaded = true;
                                        await SetValuesFromDescriptionAsync(cloudConnectionResult.Content as ObdenixDeviceDescription, combinedCloudToken).ConfigureAwait(false);
                                    }

                                    combinedCloudToken.ThrowIfCancellationRequested();

                                    var preferCloudConnection = SettingsHelper.ReadPreferCloudConnection();
                                    if (preferCloudConnection)
                                    {
                                        httpLinkedToken.Cancel();
                                    }
                                }
                                else
                                {
                                    // Records the hub-trust reason from the failed cloud result
                                    // before the channel is dropped from the list.
                                    SetHubTrustedUnauthorizedReasonMessage(cloudConnectionResult: cloudConnectionResult);

                                    RemoveConnectionType(ObdenixDeviceConnectionTypes.AzureServiceBus);
                                }
                            }, combinedCloudToken);
                        }
                    }

                    cancellationToken.ThrowIfCancellationRequested();

                    // The preferred channel is awaited first. If it succeeded, the other channel
                    // is cancelled and not awaited; otherwise the other task, if one was started,
                    // is awaited as well. For example, with the cloud preferred and the cloud
                    // query failing, the HTTP task is awaited next.
                    if (SettingsHelper.ReadPreferCloudConnection() && cloudTask != null)
                    {
                        await cloudTask.ConfigureAwait(false);
                        if (cloudTask.IsCompleted && cloudConnectionResult.IsSuccess)
                        {
                            httpLinkedToken.Cancel();
                        }
                        else
                        {
                            if (httpTask != null)
                            {
                                await httpTask.ConfigureAwait(false);
                            }
                        }
                    }
                    else
                    {
                        if (httpTask != null)
                        {
                            await httpTask.ConfigureAwait(false);
                        }
                        if (httpTask != null && httpTask.IsCompleted && httpConnectionResult.IsSuccess)
                        {
                            cloudLinkedToken.Cancel();
                        }
                        else
                        {
                            if (cloudTask != null)
                            {
                                await cloudTask.ConfigureAwait(false);
                            }
                        }
                    }

                    // This runs only when neither channel succeeded, and the HTTP result takes
                    // precedence. Failure content sets State and Message and the method still
                    // returns true. A wrapped exception is rethrown into the catch blocks below.
                    // If no task ran at all, this generic failure is thrown.
                    if (httpConnectionResult?.IsSuccess != true && cloudConnectionResult?.IsSuccess != true)
                    {
                        if (httpConnectionResult != null)
                        {
                            SetValuesOrThrowFromFailedConnectionResult(httpConnectionResult);
                        }
                        else if (cloudConnectionResult != null)
                        {
                            SetValuesOrThrowFromFailedConnectionResult(cloudConnectionResult);
                        }
                        else
                        {
                            throw new MessageException(ResourcesHelper.GetValue("ObdenixDevice_AllConnectionAttemptsFailed"));
                        }
                    }

                    return true;
                }
                catch (TaskCanceledException)
                {
                    State = ObdenixDeviceStates.Failed;
                    Message = ResourcesHelper.GetValue("ObdenixEdgeDevice_ConnectionFailedPleaseCheckTheIPAddressOrHostname");
                    return false;
                }
                catch (IoTDeviceUnauthorizedException)
                {
                    State = ObdenixDeviceStates.AccessDenied;
                    Message = ResourcesHelper.GetValue("ObdenixDevice_AccessDenied");
                    return false;
                }
                catch (Exception ex)
                {
                    State = ObdenixDeviceStates.Failed;

                    // Shows the innermost exception's message. For example, an
                    // HttpRequestException wrapping a SocketException displays the socket error.
                    while (ex.InnerException != null)
                    {
                        ex = ex.InnerException;
                    }

                    Message = ex.Message ?? "";
                    return false;
                }
            }
            finally
            {
                HubTrustedUnauthorizedReasonMessage = _hubTrustedUnauthorizedReasonMessageTemp;
            }
        }

        /// <summary>
        /// Never throws, because every error ends up in the returned result. When a BoxId is known,
        /// it checks that the responder is the right device by comparing the BoxId the device
        /// reports, tries the IP address first and falls back to the name. It records which address
        /// worked in UseIPAddress.
        /// </summary>
        private async Task<ObdenixDeviceConnectionResult> RetrieveHttpRuntimeInfoAsync(CancellationToken cancellationToken)
        {
            ObdenixDeviceDescription description = null;

            try
            {
                if (!ValidateHttp())
                    throw new MessageException(ResourcesHelper.GetValue("_General_ObdenixBoxDataIsNotValid_"));

                try
                {
                    if (SettingsHelper.ReadFullyDeny40404())
                    {
                        UnsecureChannelDenied = true.ToString();
                    }
                    else
                    {
                        if (!ProductVersion.TryParse(RuntimeVersion, out var parsedRuntimeVersion) || !parsedRuntimeVersion.SmallerThan(new ProductVersion("2.13.3.1")) && string.IsNullOrEmpty(UnsecureChannelDenied))
                        {
                            var boolUnsecureChannel = await DeviceHelper.GetChannelEncryptionInfoAsyn(this, cancellationToken).ConfigureAwait(false);
                            if (boolUnsecureChannel != null)
                                UnsecureChannelDenied = Convert.ToString(boolUnsecureChannel, CultureInfo.InvariantCulture);
                        }
                    }
                }
                catch
                {
                    //ignore
                }

                // Both requests get their real URIs later. Each one fetches its own authorization
                // header, and that call may refresh tokens along the way.
                using var requestByIpAddress = new HttpRequestMessage(HttpMethod.Get, IPAddress);
                requestByIpAddress.Headers.Authorization = await GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);

                using var requestByBoxName = new HttpRequestMessage(HttpMethod.Get, Name);
                requestByBoxName.Headers.Authorization = await GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);

                HttpResponseMessage response = null;

                try
                {
                    // Three states: null means identity unverified, true means the reported BoxId
                    // matched, and false means a different device answered. useIpAddress becomes
                    // "true", "false" or stays null to match.
                    bool? boxIdIsCorrect = null;
                    string useIpAddress = null;

                    if (BoxId.IsNotNullOrWhiteSpace())
                    {
                        var ipAddressRequestFailed = false;
                        if (IPAddress.IsNotNullOrWhiteSpace())
                        {
                            try
                            {
                                // Builds the device-info URI from the flags used for the
                                // IP-address request; the name request below passes true as the
                                // second flag.
                                requestByIpAddress.RequestUri = new Uri($"{ObdenixDeviceExtensions.GetBaseUri(this, false, false)?.ToString()}api/deviceinfo");

                                cancellationToken.ThrowIfCancellationRequested();

                                response = await HttpClientSingleton.Instance.SendProxyAwareAsync(requestByIpAddress, cancellationToken).ConfigureAwait(false);

                                SetHubTrustedUnauthorizedReasonMessage(httpResponse: response);

                                if (response.IsSuccessStatusCode)
                                {
                                    cancellationToken.ThrowIfCancellationRequested();

                                    description = await ParseDeviceInfoJsonAsync(response, cancellationToken).ConfigureAwait(false);
                                    if (description != null)
                                    {
                                        if (description.BoxId.IsNotNullOrWhiteSpace())
                                        {
                                            if (description.BoxId.Equals(BoxId, StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                useIpAddress = "true";
                                                boxIdIsCorrect = true;
                                            }
                                            else
                                            {
                                                boxIdIsCorrect = false;
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Cancellation propagates, so the caller sees it. Any other error
                                // only marks the IP attempt as failed, which triggers the name
                                // fallback.
                                if (ex is TaskCanceledException)
                                    throw;

                                // ignore any error, try request by box name
                                ipAddressRequestFailed = true;
                            }
                        }

                        // Falls back to the name when there is no IP, the IP request threw, or the
                        // IP reached a different device. If the IP request succeeded with an error
                        // status, identity stays null, no fallback happens, and that response is
                        // evaluated below.
                        if (IPAddress.IsNullOrWhiteSpace() || ipAddressRequestFailed || boxIdIsCorrect == false)
                        {
                            requestByBoxName.RequestUri = new Uri($"{ObdenixDeviceExtensions.GetBaseUri(this, true, false)?.ToString()}api/deviceinfo");

                            cancellationToken.ThrowIfCancellationRequested();

                            response = await HttpClientSingleton.Instance.SendProxyAwareAsync(requestByBoxName, cancellationToken).ConfigureAwait(false);

                            SetHubTrustedUnauthorizedReasonMessage(httpResponse: response);

                            if (response.IsSuccessStatusCode)
                            {
                                cancellationToken.ThrowIfCancellationRequested();

                                description = await ParseDeviceInfoJsonAsync(response, cancellationToken).ConfigureAwait(false);
                                if (description != null)
                                {
                                    if (description.BoxId.IsNotNullOrWhiteSpace())
                                    {
                                        if (description.BoxId.Equals(BoxId, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            // When the name reaches the correct device after the
                                            // IP attempt failed, the stored IP is re-resolved from
                                            // the name so it follows the device.
                                            if (ipAddressRequestFailed || boxIdIsCorrect == false)
                                            {
                                                // update IP address
                                                try
                                                {
                                                    cancellationToken.ThrowIfCancellationRequested();

                                                    var serverIpAddress = await IPv4ConnectionHelper.GetIpAddressAsync(Name).ConfigureAwait(false);
                                                    if (serverIpAddress != null)
                                                        IPAddress = serverIpAddress;
                                                }
                                                catch
                                                {
                                                    // ignored
                                                }
                                            }

                                            // Marks the name as the working address, which Address
                                            // then prefers.
                                            useIpAddress = "false";
                                            boxIdIsCorrect = true;
                                        }
                                        else
                                        {
                                            boxIdIsCorrect = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no BoxId stored there is nothing to verify. One request goes to the
                        // IP-based URI, and UseIPAddress ends up null, so Address falls back to
                        // its default order.
                        using var request = new HttpRequestMessage(HttpMethod.Get, new Uri($"{ObdenixDeviceExtensions.GetBaseUri(this, false, false)?.ToString()}api/deviceinfo"));
                        request.Headers.Authorization = await GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);
                        response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false);
                    }

                    // Reached whenever the requests finished without an exception, so a run that
                    // could not verify identity also clears any earlier address preference.
                    UseIPAddress = useIpAddress;

                    // A mismatch on the last checked address reports the device as missing rather
                    // than loading data from a different device.
                    if (boxIdIsCorrect == false)
                        return new(ObdenixDeviceStates.Failed, ResourcesHelper.GetValue("ObdenixDevice_TheObdenixBoxCouldNotBeFoundInTheNetwork"));

                    if (response.IsSuccessStatusCode)
                    {
                        // A description already parsed during the identity check is reused, so the
                        // response body is not read twice.
                        if (description == null)
                        {
                            description = await ParseDeviceInfoJsonAsync(response, cancellationToken).ConfigureAwait(false);
                        }

                        if (description != null)
                        {
                            // A missing header means "false". When the admin header is missing, a
                            // "pbadmin" username (compared case-insensitively) is taken as admin;
                            // otherwise the value from the description stays.
                            response.Headers.TryGetValues("unsecurechanneldenied", out var unsecureChannelHeaderValue);
                            description.UnsecureChannelDenied = unsecureChannelHeaderValue == null ? "false" : unsecureChannelHeaderValue.FirstOrDefault();

                            response.Headers.TryGetValues("IsWindowsAdminUser", out var windowsAdminHeaderValue);
                            if (windowsAdminHeaderValue == null)
                            {
                                if (string.Equals(Username, "pbadmin", StringComparison.InvariantCultureIgnoreCase))
                                    description.IsWindowsAdminUser = "true";
                            }
                            else
                            {
                                description.IsWindowsAdminUser = windowsAdminHeaderValue.FirstOrDefault();
                            }
                        }
                    }
                    else if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // The error text is the body's "error" property when the body is a JSON
                        // object that has one, else the raw body. The exception thrown below is
                        // caught by the enclosing catch and returned as exception content, and the
                        // outer unauthorized handler does not see it.
                        var errorMessage = await response.Content.ReadAsStringAsync();
                        try
                        {
                            var jObj = JsonConvert.DeserializeObject<JObject>(errorMessage);
                            if (jObj != null && jObj.TryGetValue("error", out var errMsg))
                            {
                                errorMessage = errMsg.Value<string>();
                            }
                        }
                        catch
                        {
                            // ignore any conversion error
                        }
                        throw new IoTDeviceUnauthorizedException(errorMessage);
                    }
                }
                catch (Exception ex)
                {
                    // Only timeouts and HTTP errors trigger the re-resolution; the lookup uses
                    // Name, or IPAddress when Name is null. Only a SocketException from the lookup
                    // is swallowed. Any other exception escapes to the outer handler, which wraps
                    // that exception instead of the original one.
                    if (ex is TaskCanceledException or HttpRequestException)
                    {
                        try
                        {
                            // If the host is currently not reachable and the current IP address is different to the IP address saved in the user's settings, the problem may be that the DHCP has assigned a new IP address to the box. In this case, it is tried to use the saved hostname to get an up-to-date IP address.
                            var serverIpAddress = await IPv4ConnectionHelper.GetIpAddressAsync(Name ?? IPAddress).ConfigureAwait(false);
                            if (serverIpAddress.IsNotNullOrWhiteSpace())
                            {
                                IPAddress = serverIpAddress;
                                // Resetting to Unloaded means the next
                                // FullRetrieveRuntimeInfoAsync call matches none of its state
                                // branches and simply queries again.
                                State = ObdenixDeviceStates.Unloaded;
                            }
                        }
                        catch (SocketException)
                        {
                        }
                    }

                    // The original error is returned even when a new IP was found, so this attempt
                    // still counts as failed.
                    return new(ex);
                }
                finally
                {
                    // Disposed only after the headers and body have been read into description.
                    response?.Dispose();
                }

                return new(description);
            }
            catch (IoTDeviceUnauthorizedException ex)
            {
                return new(ObdenixDeviceStates.AccessDenied, ex.Message ?? ResourcesHelper.GetValue("ObdenixDevice_AccessDenied"));
            }
            catch (Exception ex)
            {
                return new(ex);
            }
        }

        /// <summary>
        /// Only ever sets the pending reason and never clears it; FullRetrieveRuntimeInfoAsync
        /// clears it at the start of each run. The header must read exactly "True". For cloud
        /// results, the exception message text is compared. When both arguments are given, the HTTP
        /// response wins.
        /// </summary>
        private void SetHubTrustedUnauthorizedReasonMessage(HttpResponseMessage httpResponse = null, ObdenixDeviceConnectionResult cloudConnectionResult = null)
        {
            if (httpResponse != null)
            {
                if (httpResponse.Headers.TryGetValues("TrustedBoxPermissionsNotFoundInHubServer", out var v))
                {
                    if (v.FirstOrDefault() == "True")
                    {
                        this._hubTrustedUnauthorizedReasonMessageTemp = ResourcesHelper.GetValue("ObdenixDevice_HubTrustedAuthorizationErrorMessage");
                    }
                }
            }
            else if (cloudConnectionResult != null)
            {
                if((cloudConnectionResult.Content as CloudConnectionResultException)?.Message == "TrustedBoxPermissionsNotFoundInHubServer")
                {
                    this._hubTrustedUnauthorizedReasonMessageTemp = ResourcesHelper.GetValue("ObdenixDevice_HubTrustedAuthorizationErrorMessage");
                }
            }
        }

        /// <summary>
        /// Connects to the broker without passing the cancellation token, then sends the
        /// device-info request with it. Any exception, including one from deserialization, is
        /// wrapped as a failed result.
        /// </summary>
        private async Task<ObdenixDeviceConnectionResult> RetrieveCloudRuntimeInfoAsync(ObdenixHubInfo hubInfo, CancellationToken cancellationToken)
        {
            try
            {
                await MessageBrokerService.ConnectMessageQueueServerAsync(this, hubInfo, false).ConfigureAwait(false);

                var data = await MessageBrokerService.SendRequestAsync<string>(this, "ApiGetDeviceInfo", cancellationToken, null, null);

                return new(JsonHelper.DeserializeResult<ObdenixDeviceDescription>(data));
            }
            catch (Exception ex)
            {
                return new(ex);
            }
        }

        /// <summary>
        /// Exchange returns the previous value, so 1 means another retrieval is already running and
        /// this call returns without doing anything. RetrieveRuntimeInfoAsync swallows every
        /// exception, so the reset below is always reached.
        /// </summary>
        public async Task StartRetrieveRuntimeInfoAsync(ObdenixHubInfo hubInfo, CancellationToken cancellationToken)
        {
            if (Interlocked.Exchange(ref _isRetreiveRuntimeInformationRunning, 1) == 1)
            {
                return;
            }

            await RetrieveRuntimeInfoAsync(hubInfo, cancellationToken);

            Interlocked.Exchange(ref _isRetreiveRuntimeInformationRunning, 0);
        }

        /// <summary>
        /// Strips any decimal part from the screen dimensions before deserializing. For example,
        /// "1080.5" becomes "1080". JObject.Parse throws if the body is not a JSON object, and the
        /// callers treat that as a failed request.
        /// </summary>
        private async Task<ObdenixDeviceDescription> ParseDeviceInfoJsonAsync(HttpResponseMessage response, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            var jsonDescription = JObject.Parse(json);

            var screenWidthToken = jsonDescription.Root["screenWidth"];// for some reason we might receive the screenWidth value in float format (with trailing digits). We need to take only the integer digits
            if (screenWidthToken != null)
            {
                var screenWidth = screenWidthToken.Value<string>();
                if (screenWidth != null)
                    jsonDescription.Root["screenWidth"] = screenWidth.Split('.')[0];
            }

            var screenHeightToken = jsonDescription.Root["screenHeight"];// for some reason we might receive the screenHeight value in float format (with trailing digits). We need to take only the integer digits
            if (screenHeightToken != null)
            {
                var screenHeight = screenHeightToken.Value<string>();
                if (screenHeight != null)
                    jsonDescription.Root["screenHeight"] = screenHeight.Split('.')[0];
            }

            return JsonHelper.DeserializeResult<ObdenixDeviceDescription>(jsonDescription.ToString());
        }

        /// <summary>
        /// Applies a successful description. BoxId is adopted only once, and later runs compare
        /// against the adopted value. With the hostname setting on, the IP is re-resolved from
        /// Name; otherwise a reported hostname replaces Name. Most fields are overwritten even with
        /// null, but Architecture only with a non-blank value. The last step sets the state to
        /// Running.
        /// </summary>
        private async Task SetValuesFromDescriptionAsync(ObdenixDeviceDescription description, CancellationToken cancellationToken)
        {
            if (description == null)
                return;

            UnsecureChannelDenied = description.UnsecureChannelDenied;

            if (IsBoxIdRetrieved != "true")
            {
                BoxId = description.BoxId;
                IsBoxIdRetrieved = "true";
            }

            if (SettingsHelper.ReadUseHostnames())
            {
                try
                {
                    var serverIpAddress = await IPv4ConnectionHelper.GetIpAddressAsync(Name).ConfigureAwait(false);
                    if (serverIpAddress.IsNotNullOrWhiteSpace())
                        IPAddress = serverIpAddress;
                }
                catch
                {
                    // ignored
                }
            }
            else if (description.HostName.IsNotNullOrWhiteSpace())
            {
                Name = description.HostName;
            }

            // Gives "WxH" when both dimensions are set. For example, 1920 and 1080 give
            // "1920x1080", and a zero in either gives "n/a".
            ScreenSize = description.ScreenWidth == 0 || description.ScreenHeight == 0
                ? "n/a"
                : $"{description.ScreenWidth}x{description.ScreenHeight}";
            RuntimeVersion = description.RuntimeVersion.IsNullOrWhiteSpace() ? "n/a" : description.RuntimeVersion;
            InitialRuntimeVersion = description.InitialRuntimeVersion;
            BranchName = description.BranchName;
            RunOnBox = description.RunOnBox;
            DefaultId = description.DefaultID;
            Obdenixs = description.Obdenixs;
            PhysicalAddresses = description.PhysicalAddresses;
            IsWindowsAdminUser = description.IsWindowsAdminUser;

            if (description.Architecture.IsNotNullOrWhiteSpace())
                Architecture = description.Architecture;

            try
            {
                if (new ProductVersion(RuntimeVersion).GreaterThan(new ProductVersion("2.9.1.18")))
                {
                    var role = await DeviceHelper.GetDeviceUserRoleAsync(this, cancellationToken).ConfigureAwait(false);
                    DeviceUserRole = role;
                }
                else
                {
                    DeviceUserRole = new Role
                    {
                        CanManageLogs = true,
                        CanManageUsers = true,
                        CanManageVisualizations = true,
                        CanReadData = true,
                        CanWriteData = true,
                        CanSetProperties = true,
                        CanSetResolution = true,
                        CanSetResources = true,
                        CanSetSystemSettings = true,
                        CanTakeScreenshot = true,
                    };
                }
            }
            catch
            {
                // ignored
            }

            State = ObdenixDeviceStates.Running;
            Message = ResourcesHelper.GetValue("_General_BoxIsUpAndRunning");
        }

        /// <summary>
        /// Does nothing for a null or successful result. Failure content is copied into Message and
        /// State. Exception content is rethrown, so FullRetrieveRuntimeInfoAsync's catch blocks
        /// classify it.
        /// </summary>
        private void SetValuesOrThrowFromFailedConnectionResult(ObdenixDeviceConnectionResult connectionResult)
        {
            if (connectionResult == null || connectionResult.IsSuccess)
                return;

            if (connectionResult.Content is ObdenixDeviceConnectionResult.FailureContent failureContent)
            {
                Message = failureContent.Message;
                State = failureContent.State;
            }
            else if (connectionResult.Content is Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Avoids duplicate entries, and always notifies MainConnectionType, because the preferred
        /// channel may have changed.
        /// </summary>
        private void AddConnectionType(ObdenixDeviceConnectionTypes connectionType)
        {
            if (!_combinedConnectionTypes.Contains(connectionType))
                _combinedConnectionTypes.Add(connectionType);

            RaisePropertyChanged(nameof(MainConnectionType));
        }

        /// <summary>
        /// Notifies even when the type was not present.
        /// </summary>
        private void RemoveConnectionType(ObdenixDeviceConnectionTypes connectionTypes)
        {
            _combinedConnectionTypes.Remove(connectionTypes);
            RaisePropertyChanged(nameof(MainConnectionType));
        }

        protected override object CloneOverride()
        {
            return new ObdenixDevice();
        }

        /// <summary>
        /// Copies values through getters, so an unset Group clones as "Default" and unset sizes or
        /// versions as "n/a". Array.Clone gives a shallow copy of Obdenixs. Tokens, Address,
        /// BoxId-related preferences outside this list, HubBoxGroup and the connection list are not
        /// assigned in this lambda.
        /// </summary>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<ObdenixDevice>(c =>
            {
                c.Architecture = (string)this.Architecture?.Clone();
                c.Group = (string)this.Group?.Clone();
                c.Message = (string)this.Message?.Clone();
                c.Password = (string)this.Password?.Clone();
                c.Obdenixs = (ObdenixDescription[])this.Obdenixs?.Clone();
                c.State = this.State;
                c.Username = (string)this.Username?.Clone();
                c.RuntimeVersion = (string)this.RuntimeVersion?.Clone();
                c.BranchName = (string)this.BranchName?.Clone();
                c.ScreenSize = (string)this.ScreenSize?.Clone();
                c.DefaultId = (string)this.DefaultId?.Clone();
                c.BoxId = (string)this.BoxId?.Clone();
                c.IsBoxIdRetrieved = (string)this.IsBoxIdRetrieved?.Clone();
                c.UseIPAddress = (string)this.UseIPAddress?.Clone();
                c.LastPasswordPrompt = this.LastPasswordPrompt;
                c.IsWindowsAdminUser = this.IsWindowsAdminUser;
                c.HubDbId = this.HubDbId;
                c.RunOnBox = RunOnBox;
            }));
        }

        public bool Equals(ObdenixDevice other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            return base.Equals(other);
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact runtime type, so a subclass instance never equals a plain
            // ObdenixDevice.
            if (obj.GetType() != GetType()) return false;
            return Equals((ObdenixDevice)obj);
        }

        public override int GetHashCode()
        {
            // Uses the base hash, which is consistent with Equals deferring to the base.
            return base.GetHashCode();
        }

        public async Task RefreshDeviceUserTokenAsync(CancellationToken cancellationToken)
        {
            // Refreshes when there is no expiry, or when the token expires within a minute of the
            // current UTC time. For example, an expiry 30 seconds away triggers a refresh.
            if (this.DeviceUserAccessTokenValidUntil == null || this.DeviceUserAccessTokenValidUntil <= DateTime.UtcNow.AddMinutes(1))
            {
                // A zero timeout means a concurrent caller does not wait; it returns immediately
                // with whatever token is currently stored.
                var isLockTaken = await _deviceUserTokenSemaphore.WaitAsync(0, cancellationToken).ConfigureAwait(false);
                if (isLockTaken)
                {
                    try
                    {
                        // Checked again under the lock, because another caller may have refreshed
                        // the token between the first check and taking the lock.
                        if (this.DeviceUserAccessTokenValidUntil == null || this.DeviceUserAccessTokenValidUntil <= DateTime.UtcNow.AddMinutes(1))
                        {
                            var deviceUserToken = await DeviceHelper.GetDeviceUserTokenAsync(this, Username, Password, cancellationToken).ConfigureAwait(false);
                            if (deviceUserToken != null)
                            {
                                this.DeviceUserAccessToken = deviceUserToken.Token;
                                this.DeviceUserAccessTokenValidUntil = deviceUserToken.Expires;
                            }
                            else
                            {
                                // Clearing both fields makes GetAuthorizationHeaderValueAsync fall
                                // back to Basic credentials.
                                this.DeviceUserAccessTokenValidUntil = null;
                                this.DeviceUserAccessToken = null;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        LogHelper.Error(e);
                        this.DeviceUserAccessTokenValidUntil = null;
                        this.DeviceUserAccessToken = null;
                    }
                    finally
                    {
                        this._deviceUserTokenSemaphore.Release();
                    }
                }
            }
        }

        /// <summary>
        /// Without a hub access token, a fresh device-user token is preferred, then Basic
        /// credentials built from "username:password" in ASCII (non-ASCII characters become '?').
        /// With a hub token, it refreshes through the hub and stores the returned tokens. The
        /// Bearer header then carries the current AccessToken, which is the old one if the refresh
        /// returned null.
        /// </summary>
        public async Task<AuthenticationHeaderValue> GetAuthorizationHeaderValueAsync(CancellationToken cancellationToken)
        {
            if (AccessToken.IsNullOrWhiteSpace())
            {
                await RefreshDeviceUserTokenAsync(cancellationToken).ConfigureAwait(false);

                if (!DeviceUserAccessToken.IsNullOrWhiteSpace())
                {
                    return new AuthenticationHeaderValue("DeviceUserAccessToken", DeviceUserAccessToken);
                }

                var authenticationString = $"{Username}:{Password}";
                var base64EncodedAuthenticationString = Convert.ToBase64String(Encoding.ASCII.GetBytes(authenticationString));
                return new AuthenticationHeaderValue("Basic", base64EncodedAuthenticationString);
            }

            var authentionInfo = await ObdenixHUBHelper.RefreshObdenixHubBoxAuthenticationTokenAsync(this, cancellationToken).ConfigureAwait(false);
            if (authentionInfo != null)
            {
                this.AccessToken = authentionInfo.AccessToken;
                this.ValidUntil = authentionInfo.ValidUntil;

                this.RefreshToken = authentionInfo.RefreshToken;
                this.RefreshTokenValidUntil = authentionInfo.RefreshTokenValidUntil;
            }

            return new AuthenticationHeaderValue("Bearer", this.AccessToken);
        }

    }
}
