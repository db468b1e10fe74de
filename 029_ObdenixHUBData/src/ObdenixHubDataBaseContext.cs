/*
 * Defines the Entity Framework Core context for the hub database, exposing one DbSet for each
 * stored entity type so that queries and saves for boxes, users, groups, shared lists, flows, link
 * projects, tokens and related records go through one unit of work. Callers construct it either
 * with options supplied from outside or with no arguments. In both cases EF Core then calls
 * OnConfiguring, which registers a WithNoLockCommandInterceptor on every instance, so the database
 * commands of all these sets pass through that interceptor.
 */
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data.Interceptors;
using Obdenix.HUB.Data.Models;

#nullable disable

namespace Obdenix.HUB.Data
{
    public partial class ObdenixHubDataBaseContext : DbContext
    {
        /// <summary>
        /// Parameterless constructor: this code configures no database provider or connection for
        /// it, and OnConfiguring adds only the interceptor.
        /// </summary>
        public ObdenixHubDataBaseContext()
        {
        }

        /// <summary>
        /// Options constructor, typically reached through dependency injection; the supplied
        /// options carry the provider and connection, and OnConfiguring still runs afterwards and
        /// adds the interceptor on top of them.
        /// </summary>
        public ObdenixHubDataBaseContext(DbContextOptions<ObdenixHubDataBaseContext> options)
            : base(options)
        {
        }

        /// <summary>
        /// EF Core discovers each entity type from these DbSet properties and assigns an instance
        /// to each property when the context is created. Each set maps by convention to a table
        /// named after the property unless the model configuration says otherwise.
        /// </summary>
        public virtual DbSet<BoxTrustRequest> BoxTrustRequests { get; set; }
        public virtual DbSet<RefreshToken> RefreshTokens { get; set; }
        public virtual DbSet<EncryptionKey> EncryptionKeys { get; set; }
        public virtual DbSet<BoxPermission> BoxPermissions { get; set; }
        public virtual DbSet<AccessRight> AccessRights { get; set; }
        public virtual DbSet<UserGroupAccessRight> UserGroupAccessRights { get; set; }
        public virtual DbSet<BoxGroup> BoxGroups { get; set; }
        public virtual DbSet<BoxStateLog> BoxStateLogs { get; set; }
        public virtual DbSet<BoxState> BoxStates { get; set; }
        public virtual DbSet<Box> Boxes { get; set; }
        public virtual DbSet<Session> Sessions { get; set; }
        public virtual DbSet<Setting> Settings { get; set; }
        public virtual DbSet<SharedConnectionType> SharedConnectionTypes { get; set; }
        public virtual DbSet<SharedConnection> SharedConnections { get; set; }
        public virtual DbSet<SharedVariableList> SharedVariableLists { get; set; }
        public virtual DbSet<SharedVariableListGroup> SharedVariableListGroups { get; set; }
        public virtual DbSet<UserGroupBox> UserGroupBoxes { get; set; }
        /// <summary>
        /// Unlike the other sets, this property is not virtual, so a derived class or a mocking
        /// framework cannot override it.
        /// </summary>
        public DbSet<AdminUserLogin> AdminUserLogins { get; set; }
        public virtual DbSet<UserGroupSharedConnection> UserGroupSharedConnections { get; set; }
        public virtual DbSet<UserGroupSharedVariableList> UserGroupSharedVariableLists { get; set; }
        public virtual DbSet<SharedVariableListColumnPermissions> SharedVariableListColumnPermissions { get; set; }
        public virtual DbSet<UserGroupUser> UserGroupUsers { get; set; }
        public virtual DbSet<UserGroup> UserGroups { get; set; }
        public virtual DbSet<User> Users { get; set; }
        /// <summary>
        /// The type is qualified as Models.Version so that the hub's model class is used rather
        /// than another type of the same name in scope, such as System.Version.
        /// </summary>
        public virtual DbSet<Models.Version> Version { get; set; }
        public virtual DbSet<VersionHistory> VersionHistory { get; set; }
        public virtual DbSet<UserPreference> UserPreferences { get; set; }
        public virtual DbSet<UserBoxGroupPreference> UserBoxGroupPreferences { get; set; }
        public virtual DbSet<Notification> Notifications { get; set; }
        public virtual DbSet<PushNotificationSubscription> PushNotificationSubscriptions { get; set; }
        /// <summary>
        /// Qualified for the same reason as Version, picking the model type over
        /// System.Environment.
        /// </summary>
        public virtual DbSet<Models.Environment> Environments { get; set; }
        public virtual DbSet<SharedVariableListPermissions> SharedVariableListPermissions { get; set; }
        public virtual DbSet<SharedVariableListUserSettings> SharedVariableListUserSettings { get; set; }
        public virtual DbSet<SharedVariableListColumnUserSettings> SharedVariableListColumnUserSettings { get; set; }
        public virtual DbSet<EmailNotificationSetting> EmailNotificationSettings { get; set; }
        public virtual DbSet<EmailNotification> EmailNotifications { get; set; }
        public virtual DbSet<MqttVariable> MqttVariables { get; set; }
        public virtual DbSet<MqttVariableStringConstraint> MqttVariableStringConstraints { get; set; }
        public virtual DbSet<MqttVariableRegexConstraint> MqttVariableRegexConstraints { get; set; }
        public virtual DbSet<MqttVariableNumberConstraint> MqttVariableNumberConstraints { get; set; }

        public virtual DbSet<BoxGroupUptimeSchedule> BoxGroupUptimeSchedules { get; set; }
        public virtual DbSet<UserGroupChange> UserGroupChanges { get; set; }
        public virtual DbSet<BoxGroupScheduledUpdate> BoxGroupScheduledUpdates { get; set; }
        /// <summary>
        /// The property name differs from the entity type name; a convention-based table name
        /// follows the property, BoxGroupScheduledUpdateHistory, not BoxGroupUpdateHistoryEntry.
        /// </summary>
        public virtual DbSet<BoxGroupUpdateHistoryEntry> BoxGroupScheduledUpdateHistory { get; set; }
        public virtual DbSet<SharedVariableListColumnValidation> SharedVariableListColumnValidations { get; set; }
        public virtual DbSet<FileManagementBlobHead> FileManagementBlobHeads { get; set; }
        public virtual DbSet<FileManagementBlob> FileManagementBlobs { get; set; }
        public virtual DbSet<FileManagementUserGroupAccessRight> FileManagementUserGroupAccessRights { get; set; }

        public virtual DbSet<HubFlowProject> HubFlowProjects { get; set; }
        public virtual DbSet<UserGroupHubFlowProject> UserGroupHubFlowProjects { get; set; }

        public virtual DbSet<ObdenixLinkProject> ObdenixLinkProjects { get; set; }
        public virtual DbSet<ObdenixLinkInstance> ObdenixLinkInstances { get; set; }
        public virtual DbSet<UserGroupObdenixLinkProject> UserGroupObdenixLinkProjects { get; set; }

        public virtual DbSet<ObdenixLinkClientConnection> ObdenixLinkClientConnections { get; set; }
        public virtual DbSet<ObdenixLinkDevice> ObdenixLinkDevices { get; set; }
        public virtual DbSet<ObdenixLinkInstanceVariable> ObdenixLinkInstanceVariables { get; set; }
        public virtual DbSet<ObdenixLinkUserToken> ObdenixLinkUserTokens { get; set; }

        public virtual DbSet<HubFlow> HubFlows { get; set; }
        public virtual DbSet<HubFlowOutputList> HubFlowOutputLists { get; set; }
        public virtual DbSet<HubFlowOutputListUserSettings> HubFlowOutputListUserSettings { get; set; }
        public virtual DbSet<HubFlowOutputListColumnUserSettings> HubFlowOutputListColumnUserSettings { get; set; }

        public virtual DbSet<BoxScheduledAppUpload> BoxScheduledAppUploads { get; set; }
        public virtual DbSet<BoxGroupApplication> BoxGroupApplications { get; set; }
        public virtual DbSet<McpOauthToken> McpOauthTokens { get; set; }
        public virtual DbSet<McpOauthClient> McpOauthClients { get; set; }
        public virtual DbSet<TestSyncUserGroup> TestSyncUserGroups { get; set; }
        public virtual DbSet<ApiKey> ApiKeys { get; set; }
        public virtual DbSet<TestSyncSchedule> TestSyncSchedules { get; set; }
        public virtual DbSet<HubFlowTriggerUserPreference> HubFlowTriggerUserPreferences { get; set; }
        public virtual DbSet<MqttDataExchangeVariableConfig> MqttDataExchangeVariableConfigs { get; set; }
        public virtual DbSet<MqttDataExchangeListConfig> MqttDataExchangeListConfigs { get; set; }

        /// <summary>
        /// EF Core invokes this once for each context instance when the instance is initialized,
        /// after any constructor-supplied options are in place, so the registration below applies
        /// whichever constructor was used.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // A new interceptor object is created for each context instance and added to any
            // interceptors already present in the options. Because it is attached to the context
            // itself, every query or save issued through any DbSet above passes through it.
            optionsBuilder.AddInterceptors(new WithNoLockCommandInterceptor());
        }
    }
}
