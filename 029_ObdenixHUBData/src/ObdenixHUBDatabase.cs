/*
 * Wraps one Entity Framework Core context and hands out repositories built over it. Each
 * repository is created on first access and then cached for the life of this object, so every
 * repository shares the same context and change tracker. Changes staged through any mix of them
 * are written by a single SaveChangesAsync call. Two connection probes are also offered: a plain
 * yes/no check, and one that opens and closes a real connection and turns failures into a readable
 * message.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data.Repositories;
using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Obdenix.HUB.Data;

/// <summary>
/// Unit-of-work style facade: its lifetime is tied to the context passed in, so one instance should
/// serve one logical operation whose changes are saved together.
/// </summary>
public class ObdenixHUBDatabase : IObdenixHUBDatabase
{
    /// <summary>
    /// The context shared by every repository below. Nothing in this class disposes it, so whoever
    /// created the context also owns its disposal.
    /// </summary>
    private readonly ObdenixHubDataBaseContext _context;

    /// <summary>
    /// Exposes the same context instance the repositories use, so direct queries or edits through
    /// it land in the same change tracker and are written by SaveChangesAsync along with repository
    /// changes.
    /// </summary>
    public ObdenixHubDataBaseContext Context => _context;

    /// <summary>
    /// The context is stored without a null check; a null argument only fails later, when a
    /// repository property, a connection check or SaveChangesAsync first touches it.
    /// </summary>
    public ObdenixHUBDatabase(ObdenixHubDataBaseContext context)
    {
        _context = context;
    }

    #region Repositories

    /// <summary>
    /// Backing fields for the lazily built repositories. Each stays null until its property is read
    /// the first time, after which the same instance is returned on every later read.
    /// </summary>
    private BoxRepository _boxes;
    private BoxGroupRepository _boxGroups;
    private UserGroupUserRepository _userGroupUserRepository;
    private SessionRepository _sessions;
    private UserRepository _users;
    private SettingRepository _settings;
    private RefreshTokenRepository _refreshTokenRepository;
    private BoxStateLogRepository _boxStateLog;
    private UserGroupRepository _userGroupRepository;
    private BoxPermissionRepository _boxPermissionRepository;
    private ApiKeyRepository _apiKeyRepository;
    private AccessRightRepository _accessRightRepository;
    private UserGroupAccessRightRepository _userGroupAccessRightRepository;
    private UserGroupBoxRepository _userGroupBoxRepository;
    private SharedConnectionRepository _sharedConnectionsRepository;
    private MembershipRepository _membershipRepository;
    private SharedVariableListRepository _sharedVariableListRepository;
    private SharedVariableListUserSettingRepository _sharedVariableListUserSettingRepository;
    private SharedVariableListPermissionRepository _sharedVariableListPermissionRepository;
    private SharedVariableListColumnUserSettingRepository _sharedVariableListColumnUserSettingRepository;
    private SharedVariableListColumnPermissionRepository _sharedVariableListColumnPermissionRepository;
    private UserPreferenceRepository _userPreferenceRepository;
    private UserBoxGroupPreferenceRepository _userBoxGroupPreferenceRepository;
    private NotificationRepository _notificationRepository;
    private PushNotificationSubscriptionsRepository _pushNotificationSubscriptionsRepository;
    private EnvironmentRepository _environmentRepository;
    private EmailNotificationSettingRepository _emailNotificationSettingRepository;
    private MqttVariableRepository _mqttVariableRepository;
    private MqttVariableRegexConstraintRepository _mqttVariableRegexConstraintRepository;
    private MqttVariableStringConstraintRepository _mqttVariableStringConstraintRepository;
    private MqttVariableNumberConstraintRepository _mqttVariableNumberConstraintRepository;
    private MqttDataExchangeVariableConfigRepository _mqttDataExchangeVariableConfigRepository;
    private MqttDataExchangeListConfigRepository _mqttDataExchangeListConfigRepository;
    private BoxGroupUptimeScheduleRepository _boxGroupUptimeScheduleRepository;
    private BoxStateRepository _boxStateRepository;
    private AdminUserLoginRepository _adminUserLoginRepository;
    private UserGroupChangeRepository _userGroupChangeRepository;
    private BoxGroupScheduledUpdateRepository _boxGroupScheduledUpdateRepository;
    private BoxGroupUpdateHistoryRepository _boxGroupScheduledUpdateHistoryRepository;
    private SharedVariableListColumnValidationRepository _sharedVariableListColumnValidationRepository;
    private FileManagementBlobHeadRepository _fileManagementBlobHeadRepository;
    private FileManagementBlobRepository _fileManagementBlobRepository;
    private FileManagementUserGroupAccessRightRepository _fileManagementUserGroupAccessRightRepository;
    private HubFlowProjectRepository _hubFlowProjectRepository;
    private WebRuntimeProjectRepository _webRuntimeProjectRepository;
    private WebRuntimeClientConnectionRepository _webRuntimeClientConnectionRepository;
    private WebRuntimeDeviceRepository _webRuntimeDeviceRepository;
    private WebRuntimeUserTokenRepository _webRuntimeUserTokenRepository;
    private HubFlowRepository _hubFlowRepository;
    private HubFlowTriggerUserPreferenceRepository _hubFlowTriggerUserPreferenceRepository;
    private HubFlowOutputListRepository _hubFlowOutputListRepository;
    private HubFlowOutputListUserSettingRepository _hubFlowOutputListUserSettingRepository;
    private HubFlowOutputListColumnUserSettingRepository _hubFlowOutputListColumnUserSettingRepository;
    private BoxTrustRequestRepository _boxTrustRequestRepository;
    private BoxScheduledAppUploadRepository _boxScheduledAppUploadRepository;
    private BoxGroupApplicationRepository _boxGroupApplicationRepository;
    private McpOauthTokenRepository _mcpOauthTokenRepository;
    private McpOauthClientRepository _mcpOauthClientRepository;
    private TestSyncUserGroupRepository _testSyncUserGroupRepository;
    private TestSyncScheduleRepository _testSyncScheduleRepository;
    private SharedVariableListGroupRepository _sharedVariableListGroupRepository;
    private UserGroupSharedVariableListRepository _userGroupSharedVariableListRepository;
    private UserGroupSharedConnectionRepository _userGroupSharedConnectionRepository;

    /// <summary>
    /// Lazy pattern used by every property in this region: `??` returns the cached repository if
    /// the field is set, otherwise the assignment inside the parentheses creates one over the
    /// shared context, stores it and yields it. Adding a repository means adding a field and a
    /// property written the same way, always passing _context so it joins the shared tracker.
    /// </summary>
    public SharedVariableListColumnValidationRepository SharedVariableListColumnValidationRepository => _sharedVariableListColumnValidationRepository ?? (_sharedVariableListColumnValidationRepository = new SharedVariableListColumnValidationRepository(_context));

    /// <summary>
    /// First read builds the BoxRepository; later reads return that same object, so any state it
    /// holds lives as long as this wrapper.
    /// </summary>
    public BoxRepository Boxes => _boxes ?? (_boxes = new BoxRepository(_context));

    public BoxGroupRepository BoxGroups => _boxGroups ?? (_boxGroups = new BoxGroupRepository(_context));

    public SessionRepository Sessions => _sessions ?? (_sessions = new SessionRepository(_context));

    public SettingRepository Settings => _settings ?? (_settings = new SettingRepository(_context));

    /// <summary>
    /// The backing field is named _boxStateLog while the property is BoxStateLogs; both refer to
    /// the same single cached instance.
    /// </summary>
    public BoxStateLogRepository BoxStateLogs => _boxStateLog ?? (_boxStateLog = new BoxStateLogRepository(_context));

    /// <summary>
    /// Repositories here are only constructed, never torn down, so they live exactly as long as
    /// this wrapper and its context.
    /// </summary>
    public UserRepository Users => _users ?? (_users = new UserRepository(_context));
    public RefreshTokenRepository RefreshTokenRepository => _refreshTokenRepository ?? (_refreshTokenRepository = new RefreshTokenRepository(_context));
    public BoxTrustRequestRepository BoxTrustRequestRepository => _boxTrustRequestRepository ?? (_boxTrustRequestRepository = new BoxTrustRequestRepository(_context));
    public UserGroupRepository UserGroupRepository => _userGroupRepository ?? (_userGroupRepository = new UserGroupRepository(_context));
    public BoxPermissionRepository BoxPermissionRepository => _boxPermissionRepository ?? (_boxPermissionRepository = new BoxPermissionRepository(_context));

    public UserGroupUserRepository UserGroupUserRepository => _userGroupUserRepository ?? (_userGroupUserRepository = new UserGroupUserRepository(_context));
    public ApiKeyRepository ApiKeyRepository => _apiKeyRepository ?? (_apiKeyRepository = new ApiKeyRepository(_context));
    public AccessRightRepository AccessRightRepository => _accessRightRepository ?? (_accessRightRepository = new AccessRightRepository(_context));

    public AdminUserLoginRepository AdminUserLoginRepository => _adminUserLoginRepository ?? (_adminUserLoginRepository = new AdminUserLoginRepository(_context));

    public UserGroupAccessRightRepository UserGroupAccessRightRepository => _userGroupAccessRightRepository ?? (_userGroupAccessRightRepository = new UserGroupAccessRightRepository(_context));
    public UserGroupBoxRepository UserGroupBoxRepository => _userGroupBoxRepository ?? (_userGroupBoxRepository = new UserGroupBoxRepository(_context));
    /// <summary>
    /// The backing field is _sharedConnectionsRepository (plural) while the property and type are
    /// singular; rename carefully so property and field stay paired.
    /// </summary>
    public SharedConnectionRepository SharedConnectionRepository => _sharedConnectionsRepository ?? (_sharedConnectionsRepository = new SharedConnectionRepository(_context));
    public MembershipRepository MembershipRepository => _membershipRepository ?? (_membershipRepository = new MembershipRepository(_context));

    public SharedVariableListRepository SharedVariableListRepository => _sharedVariableListRepository ?? (_sharedVariableListRepository = new SharedVariableListRepository(_context));

    public SharedVariableListGroupRepository SharedVariableListGroupRepository => _sharedVariableListGroupRepository ?? (_sharedVariableListGroupRepository = new SharedVariableListGroupRepository(_context));

    public SharedVariableListUserSettingRepository SharedVariableListUserSettingRepository => _sharedVariableListUserSettingRepository ?? (_sharedVariableListUserSettingRepository = new SharedVariableListUserSettingRepository(_context));
    public SharedVariableListPermissionRepository SharedVariableListPermissionRepository => _sharedVariableListPermissionRepository ?? (_sharedVariableListPermissionRepository = new SharedVariableListPermissionRepository(_context));
    public SharedVariableListColumnUserSettingRepository SharedVariableListColumnUserSettingRepository => _sharedVariableListColumnUserSettingRepository ?? (_sharedVariableListColumnUserSettingRepository = new SharedVariableListColumnUserSettingRepository(_context));
    public SharedVariableListColumnPermissionRepository SharedVariableListColumnPermissionRepository => _sharedVariableListColumnPermissionRepository ?? (_sharedVariableListColumnPermissionRepository = new SharedVariableListColumnPermissionRepository(_context));
    public UserPreferenceRepository UserPreferenceRepository => _userPreferenceRepository ?? (_userPreferenceRepository = new UserPreferenceRepository(_context));

    public UserBoxGroupPreferenceRepository UserBoxGroupPreferenceRepository => _userBoxGroupPreferenceRepository ?? (_userBoxGroupPreferenceRepository = new UserBoxGroupPreferenceRepository(_context));

    public NotificationRepository NotificationRepository => _notificationRepository ?? (_notificationRepository = new NotificationRepository(_context));

    public PushNotificationSubscriptionsRepository PushNotificationSubscriptionsRepository => _pushNotificationSubscriptionsRepository ?? (_pushNotificationSubscriptionsRepository = new PushNotificationSubscriptionsRepository(_context));

    public EnvironmentRepository EnvironmentRepository => _environmentRepository ?? (_environmentRepository = new EnvironmentRepository(_context));

    public EmailNotificationSettingRepository EmailNotificationSettingRepository => _emailNotificationSettingRepository ?? (_emailNotificationSettingRepository = new EmailNotificationSettingRepository(_context));

    public MqttVariableRepository MqttVariableRepository => _mqttVariableRepository ?? (_mqttVariableRepository = new MqttVariableRepository(_context));
    public MqttVariableRegexConstraintRepository MqttVariableRegexConstraintRepository => _mqttVariableRegexConstraintRepository ?? (_mqttVariableRegexConstraintRepository = new MqttVariableRegexConstraintRepository(_context));

    public MqttVariableStringConstraintRepository MqttVariableStringConstraintRepository => _mqttVariableStringConstraintRepository ?? (_mqttVariableStringConstraintRepository = new MqttVariableStringConstraintRepository(_context));
    public MqttVariableNumberConstraintRepository MqttVariableNumberConstraintRepository => _mqttVariableNumberConstraintRepository ?? (_mqttVariableNumberConstraintRepository = new MqttVariableNumberConstraintRepository(_context));

    public MqttDataExchangeVariableConfigRepository MqttDataExchangeVariableConfigRepository => _mqttDataExchangeVariableConfigRepository ?? (_mqttDataExchangeVariableConfigRepository = new MqttDataExchangeVariableConfigRepository(_context));
    public MqttDataExchangeListConfigRepository MqttDataExchangeListConfigRepository => _mqttDataExchangeListConfigRepository ?? (_mqttDataExchangeListConfigRepository = new MqttDataExchangeListConfigRepository(_context));
    public BoxGroupUptimeScheduleRepository BoxGroupUptimeScheduleRepository => _boxGroupUptimeScheduleRepository ?? (_boxGroupUptimeScheduleRepository = new BoxGroupUptimeScheduleRepository(_context));
    public BoxStateRepository BoxStateRepository => _boxStateRepository ?? (_boxStateRepository = new BoxStateRepository(_context));
    public UserGroupChangeRepository UserGroupChangeRepository => _userGroupChangeRepository ?? (_userGroupChangeRepository = new UserGroupChangeRepository(_context));

    public BoxGroupScheduledUpdateRepository BoxGroupScheduledUpdateRepository => _boxGroupScheduledUpdateRepository ?? (_boxGroupScheduledUpdateRepository = new BoxGroupScheduledUpdateRepository(_context));

    public FileManagementBlobHeadRepository FileManagementBlobHeadRepository => _fileManagementBlobHeadRepository ?? (_fileManagementBlobHeadRepository = new FileManagementBlobHeadRepository(_context));

    public FileManagementBlobRepository FileManagementBlobRepository => _fileManagementBlobRepository ?? (_fileManagementBlobRepository = new FileManagementBlobRepository(_context));

    /// <summary>
    /// Same lazy pattern as the others, only split over two lines; the `??` and the parenthesised
    /// assignment form one expression.
    /// </summary>
    public FileManagementUserGroupAccessRightRepository FileManagementUserGroupAccessRightRepository => _fileManagementUserGroupAccessRightRepository ??
        (_fileManagementUserGroupAccessRightRepository = new FileManagementUserGroupAccessRightRepository(_context));

    /// <summary>
    /// The property name says ScheduledUpdateHistory but the type it builds and returns is
    /// BoxGroupUpdateHistoryRepository; callers must use the property name, and renaming either
    /// side changes what callers see.
    /// </summary>
    public BoxGroupUpdateHistoryRepository BoxGroupScheduledUpdateHistoryRepository => _boxGroupScheduledUpdateHistoryRepository ??
        (_boxGroupScheduledUpdateHistoryRepository = new BoxGroupUpdateHistoryRepository(_context));

    public HubFlowProjectRepository HubFlowProjectRepository => _hubFlowProjectRepository ?? (_hubFlowProjectRepository = new HubFlowProjectRepository(_context));

    public WebRuntimeProjectRepository WebRuntimeProjectRepository => _webRuntimeProjectRepository ?? (_webRuntimeProjectRepository = new WebRuntimeProjectRepository(_context));
    public WebRuntimeClientConnectionRepository WebRuntimeClientConnectionRepository => _webRuntimeClientConnectionRepository ?? (_webRuntimeClientConnectionRepository = new WebRuntimeClientConnectionRepository(_context));
    public WebRuntimeDeviceRepository WebRuntimeDeviceRepository => _webRuntimeDeviceRepository ?? (_webRuntimeDeviceRepository = new WebRuntimeDeviceRepository(_context));
    public WebRuntimeUserTokenRepository WebRuntimeUserTokenRepository => _webRuntimeUserTokenRepository ?? (_webRuntimeUserTokenRepository = new WebRuntimeUserTokenRepository(_context));

    public HubFlowRepository HubFlowRepository => _hubFlowRepository ?? (_hubFlowRepository = new HubFlowRepository(_context));

    public HubFlowTriggerUserPreferenceRepository HubFlowTriggerUserPreferenceRepository => _hubFlowTriggerUserPreferenceRepository ?? (_hubFlowTriggerUserPreferenceRepository = new HubFlowTriggerUserPreferenceRepository(_context));

    public HubFlowOutputListRepository HubFlowOutputListRepository => _hubFlowOutputListRepository ?? (_hubFlowOutputListRepository = new HubFlowOutputListRepository(_context));

    public HubFlowOutputListUserSettingRepository HubFlowOutputListUserSettingRepository => _hubFlowOutputListUserSettingRepository ?? (_hubFlowOutputListUserSettingRepository = new HubFlowOutputListUserSettingRepository(_context));

    public HubFlowOutputListColumnUserSettingRepository HubFlowOutputListColumnUserSettingRepository => _hubFlowOutputListColumnUserSettingRepository ?? (_hubFlowOutputListColumnUserSettingRepository = new HubFlowOutputListColumnUserSettingRepository(_context));

    public BoxScheduledAppUploadRepository BoxScheduledAppUploadRepository => _boxScheduledAppUploadRepository ?? (_boxScheduledAppUploadRepository = new BoxScheduledAppUploadRepository(_context));

    public BoxGroupApplicationRepository BoxGroupApplicationRepository => _boxGroupApplicationRepository ?? (_boxGroupApplicationRepository = new BoxGroupApplicationRepository(_context));

    public McpOauthTokenRepository McpOauthTokenRepository => _mcpOauthTokenRepository ?? (_mcpOauthTokenRepository = new McpOauthTokenRepository(_context));

    public McpOauthClientRepository McpOauthClientRepository => _mcpOauthClientRepository ?? (_mcpOauthClientRepository = new McpOauthClientRepository(_context));

    /// <summary>
    /// Both test-sync repositories follow the same first-read creation and share the context like
    /// every other repository.
    /// </summary>
    public TestSyncUserGroupRepository TestSyncUserGroupRepository => _testSyncUserGroupRepository ?? (_testSyncUserGroupRepository = new TestSyncUserGroupRepository(_context));
    public TestSyncScheduleRepository TestSyncScheduleRepository => _testSyncScheduleRepository ?? (_testSyncScheduleRepository = new TestSyncScheduleRepository(_context));

    public UserGroupSharedVariableListRepository UserGroupSharedVariableListRepository => _userGroupSharedVariableListRepository ?? (_userGroupSharedVariableListRepository = new UserGroupSharedVariableListRepository(_context));

    /// <summary>
    /// Last repository in the region; like the rest, it is built over _context so its changes are
    /// saved by SaveChangesAsync.
    /// </summary>
    public UserGroupSharedConnectionRepository UserGroupSharedConnectionRepository => _userGroupSharedConnectionRepository ?? (_userGroupSharedConnectionRepository = new UserGroupSharedConnectionRepository(_context));

    #endregion Repositories

    /// <summary>
    /// Quick probe that delegates to EF Core's CanConnect and yields only true or false, with no
    /// reason for a failure; use the out overload when the cause is needed.
    /// </summary>
    public bool CheckConnection()
    {
        return _context.Database.CanConnect();
    }

    /// <summary>
    /// Detailed probe: errorMessage is assigned on every path, empty on success and prefixed with
    /// "Database connection error:" on failure, so callers can show it directly without a null
    /// check.
    /// </summary>
    public bool CheckConnection(out string errorMessage)
    {
        try
        {
            // Opening explicitly forces a real connection attempt to the server, and closing
            // straight away releases it. If either call throws, control goes to the matching catch
            // below and the method returns false instead of letting the exception escape.
            _context.Database.OpenConnection();
            _context.Database.CloseConnection();
            // Set only after both open and close have succeeded, so an empty message is paired
            // only with a true result.
            errorMessage = string.Empty;
            return true;
        }
        catch (SqlException sqlException)
        {
            // The catches run in order: SqlException first, then InvalidOperationException, then
            // anything else. Within the SqlException branch, Number -2 is reported as the timeout
            // message below rather than the raw driver text.
            if (sqlException.Number == -2)
            {
                errorMessage = $"Database connection error: The server did not respond within the specified timeout period.";
            }
            else if (sqlException.InnerException is SocketException innerException)
            {
                errorMessage = $"Database connection error: {innerException.Message}";
            }
            else
            {
                // Any other SQL error falls back to the SqlException's top-level message.
                errorMessage = $"Database connection error: {sqlException.Message}";
            }

            return false;
        }
        catch (InvalidOperationException exception)
        {
            // Walks the InnerException chain down to its deepest exception and reports that
            // message. For example, an InvalidOperationException wrapping another exception that
            // wraps a socket error yields the socket error's message, not the outer wrapper's
            // text.
            Exception exep = exception;
            // Stops when InnerException is null, so an exception with no inner exception reports
            // its own message unchanged.
            while (exep.InnerException != null)
            {
                exep = exep.InnerException;
            }

            errorMessage = $"Database connection error: {exep.Message}";
            return false;
        }
        catch (Exception e)
        {
            // Catch-all for any other exception type: only the top-level message is used, with no
            // unwrapping of inner exceptions.
            errorMessage = $"Database connection error: {e.Message}";
            return false;
        }
    }

    /// <summary>
    /// Commits everything tracked by the shared context in one call, including changes staged
    /// through any repository above or through Context. The task's result is EF Core's count of
    /// state entries written, and any failure surfaces through the returned task rather than being
    /// turned into a message as the connection checks do.
    /// </summary>
    public Task<int> SaveChangesAsync()
    {
        return _context.SaveChangesAsync();
    }
}
