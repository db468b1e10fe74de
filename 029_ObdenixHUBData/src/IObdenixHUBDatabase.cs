/*
 * Declares what the data layer gives callers: the context, one get-only repository property per
 * entity area, two CheckConnection overloads and SaveChangesAsync. ServiceCollectionExtensions
 * registers ObdenixHUBDatabase as the scoped implementation. Within one DI scope, every consumer
 * therefore receives the same instance and the same context. Resolve it only in scoped or
 * transient consumers, because a singleton holding it would keep one context alive across all
 * scopes.
 */
using Obdenix.HUB.Common;
using Obdenix.HUB.Data.Repositories;
using System.Threading.Tasks;

namespace Obdenix.HUB.Data
{
    /// <summary>
    /// Facade over the scoped ObdenixHubDataBaseContext. It exposes one repository per entity
    /// area, and all of them write through the same Context, so a single SaveChangesAsync persists
    /// changes made through any of them together.
    /// </summary>
    public interface IObdenixHUBDatabase
    {
        /// <summary>
        /// This is the raw ObdenixHubDataBaseContext behind every repository. Queries or tracked
        /// edits made directly on it are committed by the same SaveChangesAsync, so they can be
        /// mixed with repository calls in one scope.
        /// </summary>
        ObdenixHubDataBaseContext Context { get; }

        /// <summary>
        /// The first six properties use plural area names (Boxes, BoxGroups, Sessions, Users,
        /// Settings, BoxStateLogs). Later ones repeat their repository type name, with one
        /// exception further down; follow the later pattern when adding a property.
        /// </summary>
        BoxRepository Boxes { get; }
        BoxGroupRepository BoxGroups { get; }
        SessionRepository Sessions { get; }
        UserRepository Users { get; }
        SettingRepository Settings { get; }
        BoxStateLogRepository BoxStateLogs { get; }
        RefreshTokenRepository RefreshTokenRepository { get; }
        BoxTrustRequestRepository BoxTrustRequestRepository { get; }
        BoxStateRepository BoxStateRepository { get; }
        UserGroupRepository UserGroupRepository { get; }
        UserGroupUserRepository UserGroupUserRepository { get; }
        PushNotificationSubscriptionsRepository PushNotificationSubscriptionsRepository { get; }
        ApiKeyRepository ApiKeyRepository { get; }
        AccessRightRepository AccessRightRepository { get; }
        AdminUserLoginRepository AdminUserLoginRepository { get; }
        UserGroupAccessRightRepository UserGroupAccessRightRepository { get; }
        BoxPermissionRepository BoxPermissionRepository { get; }
        UserGroupBoxRepository UserGroupBoxRepository { get; }
        SharedConnectionRepository SharedConnectionRepository { get; }
        MembershipRepository MembershipRepository { get; }
        /// <summary>
        /// Shared variable lists are spread over this property and the five after it, plus
        /// SharedVariableListColumnValidationRepository and UserGroupSharedVariableListRepository
        /// further down. They share one context, so edits across them in a scope are saved by a
        /// single SaveChangesAsync.
        /// </summary>
        SharedVariableListRepository SharedVariableListRepository { get; }
        SharedVariableListGroupRepository SharedVariableListGroupRepository { get; }
        SharedVariableListUserSettingRepository SharedVariableListUserSettingRepository { get; }
        SharedVariableListPermissionRepository SharedVariableListPermissionRepository { get; }
        SharedVariableListColumnUserSettingRepository SharedVariableListColumnUserSettingRepository { get; }
        SharedVariableListColumnPermissionRepository SharedVariableListColumnPermissionRepository { get; }
        UserPreferenceRepository UserPreferenceRepository { get; }
        UserBoxGroupPreferenceRepository UserBoxGroupPreferenceRepository { get; }
        NotificationRepository NotificationRepository { get; }
        EnvironmentRepository EnvironmentRepository { get; }
        EmailNotificationSettingRepository EmailNotificationSettingRepository { get; }
        /// <summary>
        /// MqttVariableRepository is followed by separate repositories for regex, string and number
        /// constraints and for the two data exchange configs. Code touching a variable and its
        /// constraints uses several properties but still commits with one save.
        /// </summary>
        MqttVariableRepository MqttVariableRepository { get; }
        MqttVariableRegexConstraintRepository MqttVariableRegexConstraintRepository { get; }
        MqttVariableStringConstraintRepository MqttVariableStringConstraintRepository { get; }
        MqttVariableNumberConstraintRepository MqttVariableNumberConstraintRepository { get; }
        MqttDataExchangeVariableConfigRepository MqttDataExchangeVariableConfigRepository { get; }
        MqttDataExchangeListConfigRepository MqttDataExchangeListConfigRepository { get; }
        BoxGroupUptimeScheduleRepository BoxGroupUptimeScheduleRepository { get; }
        UserGroupChangeRepository UserGroupChangeRepository { get; }
        BoxGroupScheduledUpdateRepository BoxGroupScheduledUpdateRepository { get; }
        /// <summary>
        /// The property is named BoxGroupScheduledUpdateHistoryRepository but typed
        /// BoxGroupUpdateHistoryRepository. Search by the type name when tracing it, and keep the
        /// property name, because consumers bind to it.
        /// </summary>
        BoxGroupUpdateHistoryRepository BoxGroupScheduledUpdateHistoryRepository { get; }
        SharedVariableListColumnValidationRepository SharedVariableListColumnValidationRepository { get; }
        FileManagementBlobHeadRepository FileManagementBlobHeadRepository { get; }
        FileManagementBlobRepository FileManagementBlobRepository { get; }
        FileManagementUserGroupAccessRightRepository FileManagementUserGroupAccessRightRepository { get; }
        HubFlowProjectRepository HubFlowProjectRepository { get; }
        WebRuntimeProjectRepository WebRuntimeProjectRepository { get; }
        WebRuntimeClientConnectionRepository WebRuntimeClientConnectionRepository { get; }
        WebRuntimeDeviceRepository WebRuntimeDeviceRepository { get; }
        WebRuntimeUserTokenRepository WebRuntimeUserTokenRepository { get; }
        HubFlowRepository HubFlowRepository { get; }
        HubFlowTriggerUserPreferenceRepository HubFlowTriggerUserPreferenceRepository { get; }
        HubFlowOutputListRepository HubFlowOutputListRepository { get; }
        HubFlowOutputListUserSettingRepository HubFlowOutputListUserSettingRepository { get; }
        HubFlowOutputListColumnUserSettingRepository HubFlowOutputListColumnUserSettingRepository { get; }
        BoxScheduledAppUploadRepository BoxScheduledAppUploadRepository { get; }
        BoxGroupApplicationRepository BoxGroupApplicationRepository { get; }
        McpOauthTokenRepository McpOauthTokenRepository { get; }
        McpOauthClientRepository McpOauthClientRepository { get; }
        TestSyncUserGroupRepository TestSyncUserGroupRepository { get; }
        TestSyncScheduleRepository TestSyncScheduleRepository { get; }
        UserGroupSharedVariableListRepository UserGroupSharedVariableListRepository { get; }
        /// <summary>
        /// Every property here is getter-only, so the implementation chooses the instances and
        /// consumers cannot replace a repository through this interface.
        /// </summary>
        UserGroupSharedConnectionRepository UserGroupSharedConnectionRepository { get; }

        /// <summary>
        /// Checks that the connection is Up and Running
        /// </summary>
        /// <returns>true if DB connection is ok</returns>
        bool CheckConnection();

        /// <summary>
        /// Checks that the connection is Up and Running
        /// </summary>
        /// <returns>true if DB connection is ok</returns>
        bool CheckConnection(out string errorMessage);

        /// <summary>
        /// Saves all changes
        /// </summary>
        Task<int> SaveChangesAsync();
    }
}
