/*
 * Backs the dialog for editing hub connection details by working on clones of the user and package
 * hub settings, so edits leave the caller's objects untouched. The constructor compares the two
 * copies, marks the dialog connected when a URL and group key are present, and picks the hub type,
 * whose setter rewrites the user copy's URL. CredentialsMatch, IsConnected and Version each
 * re-announce IsTransferHubListsVisible, which needs all three plus a hub version of at least
 * 2.1.0.0.0. SetGroupKeyAuthCommand switches between group-key and user-name/password sign-in from
 * a command parameter.
 */
using Obdenix.Common.Core.Versioning;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Obdenix.Designer.ViewModels
{
    internal class EditObdenixHubInfoDialogViewModel : ViewModelBase
    {
        #region HubType

        public enum HubType
        {
            OnPremise,
            Online,
        }
        #endregion

        #region ConnectionActiveState

        public enum ConnectionActiveState
        {
            Loading,
            Failed,
            Connected,
            Unsynchronized,
            Synchronized,
        }
        #endregion

        #region Orgnization

        /// <summary>
        /// Plain data holder for one organization entry shown in Organizations; the id is nullable,
        /// so an entry may carry no id.
        /// </summary>
        public class Organization
        {
            #region Properties

            public int? OrganizationId { get; set; }

            public string OrganizationName { get; set; }

            public string UserGroupKey { get; set; }
            #endregion
        }
        #endregion

        #region Fields

        private bool _credentialsMatch;
        private ConnectionActiveState _isConnectionActive;
        private bool _isConnected;
        private string _version;
        private string _hubUserPassword;
        private string _hubUserName;
        private HubType _activeHubType;
        private List<Organization> _organizations;
        private string _hubUserOrganizationName;
        private bool _isGroupKeyHubAuthentication;
        private int? _hubUserOrganizationId;
        #endregion

        #region Commands

        public ICommand SetGroupKeyAuthCommand { get; }
        #endregion

        #region Constructors

        /// <summary>
        /// Either argument may be null; a null becomes a fresh empty ObdenixHubInfo, so both hub
        /// properties are never null after construction.
        /// </summary>
        public EditObdenixHubInfoDialogViewModel(ObdenixHubInfo userHubServerInfo,
            ObdenixHubInfo packageHubServerInfo)
        {
            SetGroupKeyAuthCommand = new RelayCommand(SetGroupKeyAuth);

            PackageObdenixHubInfo = packageHubServerInfo?.Clone() as ObdenixHubInfo ?? new ObdenixHubInfo();
            UserObdenixHubInfo = userHubServerInfo?.Clone() as ObdenixHubInfo ?? new ObdenixHubInfo();

            // EqualsOrEmpty decides the initial match; when it is false CredentialsMatch stays at
            // its default false, which hides the transfer lists.
            if (PackageObdenixHubInfo.EqualsOrEmpty(UserObdenixHubInfo))
                CredentialsMatch = true;

            // The URL test uses IsNullOrEmpty while the group key uses IsNullOrWhiteSpace, so a
            // URL of only spaces still counts as present but a blank key does not.
            if (!string.IsNullOrEmpty(UserObdenixHubInfo.HubUrl) &&
                !string.IsNullOrWhiteSpace(UserObdenixHubInfo.UserGroupKey))
                IsConnected = true;

            // Must run after UserObdenixHubInfo is assigned, because the setter dereferences it; a
            // null URL also gets replaced with an empty string by that setter.
            ActiveHubType = UserObdenixHubInfo.HubUrl == null ? HubType.OnPremise : UserObdenixHubInfo.IsCloudHub ? HubType.Online : HubType.OnPremise;

        }

        #endregion

        #region Properties

        public ObdenixHubInfo UserObdenixHubInfo { get; set; }
        public ObdenixHubInfo PackageObdenixHubInfo { get; set; }

        /// <summary>
        /// Lists every HubType value for a selector, in the order Enum.GetValues returns them
        /// (OnPremise, then Online).
        /// </summary>
        public IEnumerable<HubType> HubTypeValues =>
            from HubType v in (HubType[])(System.Enum.GetValues(typeof(HubType)))
            select v;

        public List<Organization> Organizations
        {
            get => _organizations;
            set => SetProperty(value, ref _organizations);
        }

        /// <summary>
        /// The URL edits below run on every assignment, even when the value is unchanged, since
        /// they are not guarded by SetProperty's result.
        /// </summary>
        public HubType ActiveHubType
        {
            get => _activeHubType;
            set
            {
                SetProperty(value, ref _activeHubType);
                if (UserObdenixHubInfo.HubUrl == null)
                    UserObdenixHubInfo.HubUrl = string.Empty;

                // Choosing Online on a hub that is not a cloud hub overwrites the URL with the
                // fixed cloud address; choosing OnPremise on a cloud hub clears it so the user
                // types their own.
                if (value == HubType.Online &&
                    !UserObdenixHubInfo.IsCloudHub)
                {
                    UserObdenixHubInfo.HubUrl = "https://hub.example";
                }

                else if (value == HubType.OnPremise &&
                         UserObdenixHubInfo.IsCloudHub)
                {
                    UserObdenixHubInfo.HubUrl = string.Empty;
                }
            }
        }

        /// <summary>
        /// Computed on each read with no change notification; MQTT counts as enabled only with a
        /// non-blank server and a port above zero, so port 0 means off.
        /// </summary>
        public bool UserObdenixHubMqttEnabled => UserObdenixHubInfo.MQTTServer.IsNotNullOrWhiteSpace() && UserObdenixHubInfo.MQTTServerPort > 0;

        public bool PackageObdenixHubMqttEnabled => PackageObdenixHubInfo.MQTTServer.IsNotNullOrWhiteSpace() && PackageObdenixHubInfo.MQTTServerPort > 0;

        public bool CredentialsMatch
        {
            get => _credentialsMatch;
            set
            {
                SetProperty(value, ref _credentialsMatch);
                RaisePropertyChanged(nameof(IsTransferHubListsVisible));
            }
        }
        public ConnectionActiveState IsConnectionActive
        {
            get => _isConnectionActive;
            set => SetProperty(value, ref _isConnectionActive);
        }

        public bool IsConnected
        {
            get => _isConnected;
            set
            {
                SetProperty(value, ref _isConnected);
                RaisePropertyChanged(nameof(IsTransferHubListsVisible));
            }
        }
        public string Version
        {
            get => _version;
            set
            {
                SetProperty(value, ref _version);
                RaisePropertyChanged(nameof(IsTransferHubListsVisible));
            }
        }

        /// <summary>
        /// Example: connected, credentials matching and Version parsing to 2.0.x gives false;
        /// Version null, or unparsable by ProductVersion.TryParse, also gives false.
        /// </summary>
        public bool IsTransferHubListsVisible =>
            IsConnected && _version != null && CredentialsMatch &&
            ProductVersion.TryParse(_version, out var hubVersion) &&
            hubVersion >= new ProductVersion(2, 1, 0, 0, 0);

        public string HubUserName
        {
            get => _hubUserName;
            set => SetProperty(value, ref _hubUserName);
        }

        public string HubUserPassword
        {
            get => _hubUserPassword;
            set => SetProperty(value, ref _hubUserPassword);
        }

        public bool IsGroupKeyHubAuthentication
        {
            get => _isGroupKeyHubAuthentication;
            set => SetProperty(value, ref _isGroupKeyHubAuthentication);
        }

        public string HubUserOrganizationName
        {
            get => _hubUserOrganizationName;
            set => SetProperty(value, ref _hubUserOrganizationName);
        }

        public int? HubUserOrganizationId
        {
            get => _hubUserOrganizationId;
            set => SetProperty(value, ref _hubUserOrganizationId);
        }
        #endregion

        #region Actions

        /// <summary>
        /// bool.TryParse accepts "True" or "false" in any letter case; a null parameter or any
        /// other text leaves IsGroupKeyHubAuthentication unchanged.
        /// </summary>
        private void SetGroupKeyAuth(object param)
        {
            if (bool.TryParse(param?.ToString(), out var isGroupKeyHubAuthentication))
            {
                IsGroupKeyHubAuthentication = isGroupKeyHubAuthentication;
            }
        }

        #endregion
    }
}
