-- The HUB database schema at version 1.26.0.0: the tables, keys and indexes of the EF model in Obdenix.HUB.Data
-- (ObdenixHubDataBaseContext), the list schemas the repositories write to, and the stored procedure
-- StoredProcedureExecutor calls. DataBaseUpdateProcessor runs it once, on a database below 1.26.0.0.

IF SCHEMA_ID(N'variablelist') IS NULL EXEC(N'CREATE SCHEMA [variablelist]');
GO

IF SCHEMA_ID(N'flowlist') IS NULL EXEC(N'CREATE SCHEMA [flowlist]');
GO

-- An access right's id is its AccessRightEnum value (settings.sql inserts the rows), so it is not generated.
CREATE TABLE [AccessRights] (
    [AccessRightId] int NOT NULL,
    [Name] nvarchar(max) NULL,
    [Description] nvarchar(max) NULL,
    CONSTRAINT [PK_AccessRights] PRIMARY KEY ([AccessRightId])
);
GO

CREATE TABLE [AdminUserLogins] (
    [AdminUserLoginID] int NOT NULL IDENTITY,
    [UserID] int NOT NULL,
    CONSTRAINT [PK_AdminUserLogins] PRIMARY KEY ([AdminUserLoginID])
);
GO

CREATE TABLE [Boxes] (
    [BoxID] int NOT NULL IDENTITY,
    [Name] nvarchar(100) NULL,
    [Username] nvarchar(100) NULL,
    [Password] nvarchar(100) NULL,
    [IsWindowsAdminUser] bit NULL,
    [IPAddress] nvarchar(100) NULL,
    [RuntimeVersion] nvarchar(100) NULL,
    [RuntimeBranch] nvarchar(100) NULL,
    [DeviceID] nvarchar(250) NULL,
    [ConnectionEncrypted] bit NULL,
    [VisualizationID] nvarchar(max) NULL,
    [PhysicalAddresses] nvarchar(max) NULL,
    [JwtPrivateKey] varbinary(max) NULL,
    [JwtPublicKey] varbinary(max) NULL,
    [IsHubAuthTrusted] bit NOT NULL,
    [ScreenshotBase64] nvarchar(max) NULL,
    CONSTRAINT [PK_Boxes] PRIMARY KEY ([BoxID])
);
GO

CREATE TABLE [EncryptionKeys] (
    [Id] int NOT NULL IDENTITY,
    [KeyType] nvarchar(max) NULL,
    [Key] nvarchar(max) NULL,
    [CreatedAt] datetime2 NOT NULL,
    CONSTRAINT [PK_EncryptionKeys] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [Environments] (
    [EnvironmentID] int NOT NULL IDENTITY,
    [UserGroupKey] nvarchar(500) NOT NULL,
    [PbexPath] nvarchar(max) NOT NULL,
    [GalleryEnvironmentId] nvarchar(max) NULL,
    CONSTRAINT [PK_Environments] PRIMARY KEY ([EnvironmentID])
);
GO

CREATE TABLE [FileManagementBlobHeads] (
    [FileManagementBlobHeadID] bigint NOT NULL IDENTITY,
    [Path] nvarchar(max) NOT NULL,
    [Filename] nvarchar(max) NOT NULL,
    [UniqueNameOnDisk] nvarchar(max) NULL,
    [FileType] nvarchar(max) NOT NULL,
    [IsDirectory] bit NOT NULL,
    [Size] int NOT NULL,
    [CreatedTime] datetime NOT NULL DEFAULT ((getdate())),
    [LastModifiedTime] datetime NOT NULL DEFAULT ((getdate())),
    CONSTRAINT [PK_FileManagementBlobHeads] PRIMARY KEY ([FileManagementBlobHeadID])
);
GO

CREATE TABLE [McpOauthClients] (
    [ClientId] nvarchar(255) NOT NULL,
    [ClientSecret] nvarchar(max) NULL,
    [CreatedAt] datetime NOT NULL DEFAULT (GETDATE()),
    [ExpiresAt] datetime NULL,
    [RedirectUris] nvarchar(max) NULL,
    [TokenEndpointAuthMethod] nvarchar(50) NOT NULL DEFAULT N'none',
    [GrantTypes] nvarchar(max) NOT NULL,
    [ResponseTypes] nvarchar(max) NOT NULL,
    [ClientName] nvarchar(max) NULL,
    [ClientUri] nvarchar(max) NULL,
    [Scope] nvarchar(max) NULL,
    CONSTRAINT [PK_McpOauthClients] PRIMARY KEY ([ClientId])
);
GO

CREATE TABLE [ObdenixLinkDevices] (
    [ObdenixLinkDeviceID] int NOT NULL IDENTITY,
    [DeviceKey] nvarchar(64) NOT NULL,
    [PairingCode] nvarchar(16) NOT NULL,
    [Name] nvarchar(200) NULL,
    [IsLicensed] bit NOT NULL DEFAULT CAST(0 AS bit),
    [LicensedAt] datetime NULL,
    [FirstSeen] datetime NOT NULL DEFAULT ((getutcdate())),
    [LastSeen] datetime NOT NULL DEFAULT ((getutcdate())),
    [LastIpAddress] nvarchar(64) NULL,
    [LastUserAgent] nvarchar(512) NULL,
    CONSTRAINT [PK_ObdenixLinkDevices] PRIMARY KEY ([ObdenixLinkDeviceID])
);
GO

CREATE TABLE [Settings] (
    [SettingID] int NOT NULL IDENTITY,
    [SettingName] varchar(300) NOT NULL,
    [SettingValue] nvarchar(max) NOT NULL,
    [SettingType] nvarchar(50) NOT NULL,
    [SettingDescription] nvarchar(max) NULL,
    CONSTRAINT [PK_Settings] PRIMARY KEY ([SettingID])
);
GO

CREATE TABLE [SharedConnectionTypes] (
    [SharedConnectionTypeID] int NOT NULL,
    [TypeName] nvarchar(50) NOT NULL,
    CONSTRAINT [PK_SharedConnectionTypes] PRIMARY KEY ([SharedConnectionTypeID])
);
GO

CREATE TABLE [TestSyncSchedules] (
    [TestSyncScheduleID] int NOT NULL IDENTITY,
    [DayOfWeek] nvarchar(max) NULL,
    [TimeOfDay] time NOT NULL,
    CONSTRAINT [PK_TestSyncSchedules] PRIMARY KEY ([TestSyncScheduleID])
);
GO

CREATE TABLE [Users] (
    [UserID] int NOT NULL IDENTITY,
    [FirstName] nvarchar(150) NULL,
    [LastName] nvarchar(150) NULL,
    [UserName] nvarchar(150) NOT NULL,
    [DomainUserName] nvarchar(250) NULL,
    [IsObdenixLinkUserLicensed] bit NOT NULL DEFAULT CAST(0 AS bit),
    [ObdenixLinkUserLicensedAt] datetime NULL,
    CONSTRAINT [PK_Users] PRIMARY KEY ([UserID])
);
GO

CREATE TABLE [BoxStateLogs] (
    [ID] bigint NOT NULL IDENTITY,
    [BoxID] int NOT NULL,
    [BoxState] nvarchar(20) NOT NULL,
    [LogDate] datetime NOT NULL DEFAULT ((getdate())),
    CONSTRAINT [PK_BoxStateLogs] PRIMARY KEY ([ID]),
    CONSTRAINT [FK_BoxStateLog_Boxes] FOREIGN KEY ([BoxID]) REFERENCES [Boxes] ([BoxID])
);
GO

CREATE TABLE [BoxStates] (
    [Id] bigint NOT NULL IDENTITY,
    [BoxId] int NOT NULL,
    [State] nvarchar(max) NULL,
    CONSTRAINT [PK_BoxStates] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_BoxStates_Boxes_BoxId] FOREIGN KEY ([BoxId]) REFERENCES [Boxes] ([BoxID]) ON DELETE CASCADE
);
GO

CREATE TABLE [FileManagementBlobs] (
    [FileManagementBlobID] bigint NOT NULL IDENTITY,
    [FileManagementBlobHeadID] bigint NOT NULL,
    [ContentHash] varbinary(max) NOT NULL,
    [Version] datetime NOT NULL DEFAULT (getdate()),
    [IsActive] bit NOT NULL,
    [Size] int NOT NULL,
    [User] nvarchar(max) NOT NULL,
    [Differences] nvarchar(max) NULL,
    CONSTRAINT [PK_FileManagementBlobs] PRIMARY KEY ([FileManagementBlobID]),
    CONSTRAINT [FK_FileManagementBlobs_FileManagementBlobHeads] FOREIGN KEY ([FileManagementBlobHeadID]) REFERENCES [FileManagementBlobHeads] ([FileManagementBlobHeadID]) ON DELETE CASCADE
);
GO

CREATE TABLE [BoxTrustRequests] (
    [BoxTrustRequestsId] int NOT NULL IDENTITY,
    [Name] nvarchar(max) NULL,
    [IpAddress] nvarchar(max) NULL,
    [DeviceId] nvarchar(450) NULL,
    [JwtPrivateKey] varbinary(max) NULL,
    [JwtPublicKey] varbinary(max) NULL,
    [UserId] int NOT NULL,
    CONSTRAINT [PK_BoxTrustRequests] PRIMARY KEY ([BoxTrustRequestsId]),
    CONSTRAINT [FK_BoxTrustRequests_Users_UserId] FOREIGN KEY ([UserId]) REFERENCES [Users] ([UserID]) ON DELETE CASCADE
);
GO

CREATE TABLE [ObdenixLinkUserTokens] (
    [ObdenixLinkUserTokenID] int NOT NULL IDENTITY,
    [UserID] int NOT NULL,
    [TokenKey] nvarchar(64) NOT NULL,
    [CreatedAt] datetime NOT NULL DEFAULT ((getutcdate())),
    [LastSeen] datetime NOT NULL DEFAULT ((getutcdate())),
    [LastIpAddress] nvarchar(64) NULL,
    [LastUserAgent] nvarchar(512) NULL,
    CONSTRAINT [PK_ObdenixLinkUserTokens] PRIMARY KEY ([ObdenixLinkUserTokenID]),
    CONSTRAINT [FK_ObdenixLinkUserTokens_Users] FOREIGN KEY ([UserID]) REFERENCES [Users] ([UserID]) ON DELETE CASCADE
);
GO

CREATE TABLE [Sessions] (
    [SessionID] bigint NOT NULL IDENTITY,
    [CreateTime] datetime NOT NULL DEFAULT ((getdate())),
    [SessionKey] uniqueidentifier NOT NULL,
    [Expires] datetime NOT NULL,
    [UserID] int NOT NULL,
    [UserName] nvarchar(250) NOT NULL,
    [LogoutTime] datetime NULL,
    CONSTRAINT [PK_Sessions] PRIMARY KEY ([SessionID]),
    CONSTRAINT [FK_Sessions_Users] FOREIGN KEY ([UserID]) REFERENCES [Users] ([UserID])
);
GO

CREATE TABLE [SharedConnections] (
    [SharedConnectionID] int NOT NULL IDENTITY,
    [Name] nvarchar(500) NOT NULL,
    [SharedConnectionTypeID] int NOT NULL,
    [PropertiesJSON] nvarchar(max) NULL,
    [Identifier] nvarchar(500) NULL,
    [OwnerUserID] int NULL,
    CONSTRAINT [PK_SharedConnections] PRIMARY KEY ([SharedConnectionID]),
    CONSTRAINT [FK_SharedConnections_SharedConnectionTypes] FOREIGN KEY ([SharedConnectionTypeID]) REFERENCES [SharedConnectionTypes] ([SharedConnectionTypeID]),
    CONSTRAINT [FK_SharedConnections_Users] FOREIGN KEY ([OwnerUserID]) REFERENCES [Users] ([UserID])
);
GO

CREATE TABLE [SharedVariableLists] (
    [SharedVariableListID] int NOT NULL IDENTITY,
    [SharedVariableListDBObjectID] int NOT NULL,
    [SharedVariableListDBObjectName] nvarchar(250) NULL,
    [Name] AS (object_name([SharedVariableListDBObjectID])),
    [Description] nvarchar(max) NULL,
    [OwnerUserID] int NULL,
    CONSTRAINT [PK_SharedVariableList] PRIMARY KEY ([SharedVariableListID]),
    CONSTRAINT [FK_SharedVariableLists_Users] FOREIGN KEY ([OwnerUserID]) REFERENCES [Users] ([UserID])
);
GO

CREATE TABLE [UserGroups] (
    [UserGroupID] int NOT NULL IDENTITY,
    [Name] nvarchar(500) NOT NULL,
    [Key] nvarchar(500) NOT NULL,
    [OwnerUserID] int NULL,
    CONSTRAINT [PK_UserGroups] PRIMARY KEY ([UserGroupID]),
    CONSTRAINT [FK_UserGroups_Users] FOREIGN KEY ([OwnerUserID]) REFERENCES [Users] ([UserID])
);
GO

CREATE TABLE [UserPreferences] (
    [UserPreferenceID] int NOT NULL IDENTITY,
    [UserId] int NOT NULL,
    [Name] varchar(300) NOT NULL,
    [Value] nvarchar(max) NOT NULL,
    [Description] nvarchar(max) NULL,
    CONSTRAINT [PK_UserPreferences] PRIMARY KEY ([UserPreferenceID]),
    CONSTRAINT [FK_UserPreferences_Users] FOREIGN KEY ([UserId]) REFERENCES [Users] ([UserID]) ON DELETE CASCADE
);
GO

CREATE TABLE [MqttDataExchangeListConfigs] (
    [MqttDataExchangeListConfigID] int NOT NULL IDENTITY,
    [SharedVariableListID] int NOT NULL,
    [Topic] nvarchar(max) NULL,
    [QoS] int NOT NULL,
    [Retain] bit NOT NULL,
    CONSTRAINT [PK_MqttDataExchangeListConfigs] PRIMARY KEY ([MqttDataExchangeListConfigID]),
    CONSTRAINT [FK_MqttDataExchangeListConfigs_SharedVariableLists] FOREIGN KEY ([SharedVariableListID]) REFERENCES [SharedVariableLists] ([SharedVariableListID]) ON DELETE CASCADE
);
GO

CREATE TABLE [SharedVariableListColumnUserSettings] (
    [SharedVariableListColumnUserSettingsID] int NOT NULL IDENTITY,
    [SharedVariableListId] int NOT NULL,
    [UserId] int NOT NULL,
    [ColumnName] nvarchar(max) NULL,
    [DisplayIndex] int NULL,
    [Width] int NOT NULL,
    [Visible] bit NOT NULL,
    [SortOrder] int NULL,
    [SortDirection] bit NOT NULL,
    CONSTRAINT [PK_SharedVariableListColumnUserSettings] PRIMARY KEY ([SharedVariableListColumnUserSettingsID]),
    CONSTRAINT [FK_SharedVariableListColumnUserSettings_SharedVariableLists] FOREIGN KEY ([SharedVariableListId]) REFERENCES [SharedVariableLists] ([SharedVariableListID]),
    CONSTRAINT [FK_SharedVariableListColumnUserSettings_Users] FOREIGN KEY ([UserId]) REFERENCES [Users] ([UserID])
);
GO

CREATE TABLE [SharedVariableListColumnValidations] (
    [SharedVariableListColumnSettingsId] int NOT NULL IDENTITY,
    [SharedVariableListId] int NOT NULL,
    [ColumnName] nvarchar(max) NOT NULL,
    [ValidationType] nvarchar(max) NOT NULL,
    [ValidationValue] nvarchar(max) NULL,
    [ValidationListID] int NULL,
    [ValidationListColumnName] nvarchar(max) NULL,
    CONSTRAINT [PK_SharedVariableListColumnValidations] PRIMARY KEY ([SharedVariableListColumnSettingsId]),
    CONSTRAINT [FK_SharedVariableListColumnValidations_SharedVariableLists_SharedVariableListId] FOREIGN KEY ([SharedVariableListId]) REFERENCES [SharedVariableLists] ([SharedVariableListID]) ON DELETE CASCADE,
    CONSTRAINT [FK_SharedVariableListColumnValidations_ValidationList] FOREIGN KEY ([ValidationListID]) REFERENCES [SharedVariableLists] ([SharedVariableListID]) ON DELETE SET NULL
);
GO

CREATE TABLE [SharedVariableListUserSettings] (
    [SharedVariableListUserSettingsID] int NOT NULL IDENTITY,
    [SharedVariableListId] int NOT NULL,
    [UserId] int NOT NULL,
    [RowsPerPage] int NULL,
    [FilterJson] nvarchar(max) NULL,
    CONSTRAINT [PK_SharedVariableListUserSettings] PRIMARY KEY ([SharedVariableListUserSettingsID]),
    CONSTRAINT [FK_SharedVariableListUserSettings_SharedVariableLists] FOREIGN KEY ([SharedVariableListId]) REFERENCES [SharedVariableLists] ([SharedVariableListID]),
    CONSTRAINT [FK_SharedVariableListUserSettings_Users] FOREIGN KEY ([UserId]) REFERENCES [Users] ([UserID])
);
GO

CREATE TABLE [dbo].[ApiKeys] (
    [ApiKeyId] int NOT NULL IDENTITY,
    [UserGroupID] int NOT NULL,
    [Key] nvarchar(255) NOT NULL,
    [CreatedDate] datetime2 NOT NULL DEFAULT (GETDATE()),
    [ExpiryDate] datetime2 NULL,
    [IsActive] bit NOT NULL DEFAULT (1),
    [Description] nvarchar(max) NULL,
    [Scopes] nvarchar(max) NULL,
    [Revoked] bit NOT NULL DEFAULT (0),
    [RevokedDate] datetime2 NULL,
    [RevokedReason] nvarchar(max) NULL,
    [CreatedBy] int NULL,
    [UpdatedBy] int NULL,
    [UpdateDate] datetime2 NULL,
    CONSTRAINT [PK_ApiKeys] PRIMARY KEY ([ApiKeyId]),
    CONSTRAINT [FK_ApiKeys_UserGroups] FOREIGN KEY ([UserGroupID]) REFERENCES [UserGroups] ([UserGroupID]) ON DELETE CASCADE
);
GO

CREATE TABLE [BoxGroups] (
    [BoxGroupID] int NOT NULL IDENTITY,
    [Name] nvarchar(500) NOT NULL,
    [UserGroupID] int NOT NULL,
    [IsDefault] bit NOT NULL,
    CONSTRAINT [PK_BoxGroups] PRIMARY KEY ([BoxGroupID]),
    CONSTRAINT [FK_BoxGroups_UserGroups] FOREIGN KEY ([UserGroupID]) REFERENCES [UserGroups] ([UserGroupID])
);
GO

CREATE TABLE [EmailNotificationSettings] (
    [EmailNotificationSettingID] int NOT NULL IDENTITY,
    [EmailAddress] nvarchar(100) NOT NULL,
    [UserGroupID] int NOT NULL,
    [IsEnabled] bit NOT NULL DEFAULT CAST(1 AS bit),
    CONSTRAINT [PK_EmailNotificationSettings] PRIMARY KEY ([EmailNotificationSettingID]),
    CONSTRAINT [FK_EmailNotificationSettings_UserGroups] FOREIGN KEY ([UserGroupID]) REFERENCES [UserGroups] ([UserGroupID]) ON DELETE CASCADE
);
GO

CREATE TABLE [FileManagementUserGroupAccessRights] (
    [FileManagementUserGroupAccessRightID] int NOT NULL IDENTITY,
    [FileManagementBlobHeadID] bigint NOT NULL,
    [UserGroupID] int NOT NULL,
    [AccessRights] int NOT NULL,
    CONSTRAINT [PK_FileManagementUserGroupAccessRights] PRIMARY KEY ([FileManagementUserGroupAccessRightID]),
    CONSTRAINT [FK_FileManagementUserGroupAccessRights_FileManagementBlobHeads] FOREIGN KEY ([FileManagementBlobHeadID]) REFERENCES [FileManagementBlobHeads] ([FileManagementBlobHeadID]) ON DELETE CASCADE,
    CONSTRAINT [FK_FileManagementUserGroupAccessRights_UserGroups] FOREIGN KEY ([UserGroupID]) REFERENCES [UserGroups] ([UserGroupID]) ON DELETE CASCADE
);
GO

CREATE TABLE [HubFlowProjects] (
    [HubFlowProjectID] int NOT NULL IDENTITY,
    [ApplicationID] nvarchar(450) NOT NULL,
    [DisplayName] nvarchar(max) NOT NULL,
    [IsActive] bit NOT NULL,
    [LastUpdatedByUserGroupID] int NULL,
    [LastUpdated] datetime NOT NULL,
    [LastActivated] datetime NULL,
    CONSTRAINT [PK_HubFlowProjects] PRIMARY KEY ([HubFlowProjectID]),
    CONSTRAINT [FK_HubFlowProjects_LastUpdatedByUserGroup] FOREIGN KEY ([LastUpdatedByUserGroupID]) REFERENCES [UserGroups] ([UserGroupID]) ON DELETE SET NULL
);
GO

CREATE TABLE [McpOauthTokens] (
    [McpOauthTokenId] int NOT NULL IDENTITY,
    [Token] nvarchar(max) NOT NULL,
    [Scope] nvarchar(max) NOT NULL,
    [UserGroupId] int NOT NULL,
    [ClientId] nvarchar(255) NOT NULL,
    [ExpiresAt] datetime NOT NULL,
    [CreatedAt] datetime NOT NULL DEFAULT (GETDATE()),
    [IsRevoked] bit NOT NULL DEFAULT CAST(0 AS bit),
    [ReplacedByToken] nvarchar(max) NULL,
    CONSTRAINT [PK_McpOauthTokens] PRIMARY KEY ([McpOauthTokenId]),
    CONSTRAINT [FK_McpOauthTokens_UserGroups] FOREIGN KEY ([UserGroupId]) REFERENCES [UserGroups] ([UserGroupID]) ON DELETE CASCADE
);
GO

CREATE TABLE [Notifications] (
    [NotificationID] int NOT NULL IDENTITY,
    [Description] nvarchar(max) NOT NULL,
    [Priority] int NOT NULL,
    [BoxName] nvarchar(250) NULL,
    [BoxRequestUrl] nvarchar(1500) NOT NULL,
    [BoxDeviceID] nvarchar(250) NULL,
    [UserGroupID] int NOT NULL,
    [Solved] bit NOT NULL,
    [CreateTime] datetime NOT NULL DEFAULT ((getdate())),
    [NotificationGuid] uniqueidentifier NOT NULL DEFAULT ((newid())),
    [IsDeleted] bit NOT NULL,
    CONSTRAINT [PK_Notifications] PRIMARY KEY ([NotificationID]),
    CONSTRAINT [FK_Notifications_UserGroups] FOREIGN KEY ([UserGroupID]) REFERENCES [UserGroups] ([UserGroupID])
);
GO

CREATE TABLE [ObdenixLinkProjects] (
    [ObdenixLinkProjectID] int NOT NULL IDENTITY,
    [ApplicationID] nvarchar(450) NOT NULL,
    [DisplayName] nvarchar(max) NOT NULL,
    [SourceBlobHeadID] bigint NULL,
    [LastUpdatedByUserGroupID] int NULL,
    [LastUpdated] datetime NOT NULL,
    [Thumbnail] varbinary(max) NULL,
    CONSTRAINT [PK_ObdenixLinkProjects] PRIMARY KEY ([ObdenixLinkProjectID]),
    CONSTRAINT [FK_ObdenixLinkProjects_LastUpdatedByUserGroup] FOREIGN KEY ([LastUpdatedByUserGroupID]) REFERENCES [UserGroups] ([UserGroupID]) ON DELETE SET NULL,
    CONSTRAINT [FK_ObdenixLinkProjects_SourceBlobHead] FOREIGN KEY ([SourceBlobHeadID]) REFERENCES [FileManagementBlobHeads] ([FileManagementBlobHeadID]) ON DELETE SET NULL
);
GO

CREATE TABLE [PushNotificationSubscriptions] (
    [PushNotificationSubscriptionID] int NOT NULL IDENTITY,
    [UserId] int NOT NULL,
    [UserGroupID] int NOT NULL,
    [FallbackEmail] nvarchar(100) NOT NULL,
    [Endpoint] nvarchar(500) NOT NULL,
    [Key] nvarchar(100) NOT NULL,
    [Auth] nvarchar(100) NOT NULL,
    [Failed] datetime NULL,
    [CreatedAt] datetime NOT NULL DEFAULT (GETDATE()),
    CONSTRAINT [PK_PushNotificationSubscriptions] PRIMARY KEY ([PushNotificationSubscriptionID]),
    CONSTRAINT [FK_PushNotificationSubscriptions_UserGroups] FOREIGN KEY ([UserGroupID]) REFERENCES [UserGroups] ([UserGroupID]),
    CONSTRAINT [FK_PushNotificationSubscriptions_Users] FOREIGN KEY ([UserId]) REFERENCES [Users] ([UserID])
);
GO

CREATE TABLE [RefreshTokens] (
    [Id] int NOT NULL IDENTITY,
    [UserId] int NULL,
    [UserGroupId] int NULL,
    [Token] nvarchar(max) NULL,
    [ExpiryDate] datetime2 NOT NULL,
    [IsRevoked] bit NOT NULL,
    [RevokedAt] datetime2 NULL,
    [CreatedAt] datetime2 NOT NULL DEFAULT (GETDATE()),
    [BoxId] int NULL,
    CONSTRAINT [PK_RefreshTokens] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_RefreshTokens_Boxes_BoxId] FOREIGN KEY ([BoxId]) REFERENCES [Boxes] ([BoxID]),
    CONSTRAINT [FK_RefreshTokens_UserGroups_UserGroupId] FOREIGN KEY ([UserGroupId]) REFERENCES [UserGroups] ([UserGroupID]),
    CONSTRAINT [FK_RefreshTokens_Users_UserId] FOREIGN KEY ([UserId]) REFERENCES [Users] ([UserID])
);
GO

CREATE TABLE [SharedVariableListGroups] (
    [SharedVariableListGroupID] int NOT NULL IDENTITY,
    [UserGroupID] int NOT NULL,
    [Name] nvarchar(128) NULL,
    CONSTRAINT [PK_SharedVariableListGroup] PRIMARY KEY ([SharedVariableListGroupID]),
    CONSTRAINT [FK_SharedVariableListGroups_UserGroups] FOREIGN KEY ([UserGroupID]) REFERENCES [UserGroups] ([UserGroupID])
);
GO

CREATE TABLE [TestSyncUserGroups] (
    [TestSyncUserGroupId] int NOT NULL IDENTITY,
    [UserGroupId] int NOT NULL,
    CONSTRAINT [PK_TestSyncUserGroups] PRIMARY KEY ([TestSyncUserGroupId]),
    CONSTRAINT [FK_TestSyncUserGroups_UserGroups_UserGroupId] FOREIGN KEY ([UserGroupId]) REFERENCES [UserGroups] ([UserGroupID]) ON DELETE CASCADE
);
GO

CREATE TABLE [UserGroupAccessRights] (
    [UserGroupAccessRightId] int NOT NULL IDENTITY,
    [UserGroupId] int NOT NULL,
    [AccessRightId] int NOT NULL,
    CONSTRAINT [PK_UserGroupAccessRights] PRIMARY KEY ([UserGroupAccessRightId]),
    CONSTRAINT [FK_UserGroupAccessRights_AccessRights_AccessRightId] FOREIGN KEY ([AccessRightId]) REFERENCES [AccessRights] ([AccessRightId]) ON DELETE CASCADE,
    CONSTRAINT [FK_UserGroupAccessRights_UserGroups_UserGroupId] FOREIGN KEY ([UserGroupId]) REFERENCES [UserGroups] ([UserGroupID]) ON DELETE CASCADE
);
GO

CREATE TABLE [UserGroupChanges] (
    [Id] int NOT NULL IDENTITY,
    [UserGroupId] int NOT NULL,
    [Description] nvarchar(max) NULL,
    [ShowDescription] bit NOT NULL,
    [Viewed] bit NOT NULL,
    CONSTRAINT [PK_UserGroupChanges] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_UserGroupChanges_UserGroups_UserGroupId] FOREIGN KEY ([UserGroupId]) REFERENCES [UserGroups] ([UserGroupID]) ON DELETE CASCADE
);
GO

CREATE TABLE [UserGroupSharedConnections] (
    [UserGroupSharedConnectionID] int NOT NULL IDENTITY,
    [UserGroupID] int NOT NULL,
    [SharedConnectionID] int NOT NULL,
    CONSTRAINT [PK_UserGroupSharedConnections] PRIMARY KEY ([UserGroupSharedConnectionID]),
    CONSTRAINT [FK_UserGroupSharedConnections_SharedConnections] FOREIGN KEY ([SharedConnectionID]) REFERENCES [SharedConnections] ([SharedConnectionID]),
    CONSTRAINT [FK_UserGroupSharedConnections_UserGroups] FOREIGN KEY ([UserGroupID]) REFERENCES [UserGroups] ([UserGroupID])
);
GO

CREATE TABLE [UserGroupUsers] (
    [UserGroupUserID] int NOT NULL IDENTITY,
    [UserGroupID] int NOT NULL,
    [UserID] int NOT NULL,
    CONSTRAINT [PK_UserGroupUsers] PRIMARY KEY ([UserGroupUserID]),
    CONSTRAINT [FK_UserGroupUsers_UserGroupUsers] FOREIGN KEY ([UserGroupID]) REFERENCES [UserGroups] ([UserGroupID]),
    CONSTRAINT [FK_UserGroupUsers_Users] FOREIGN KEY ([UserID]) REFERENCES [Users] ([UserID])
);
GO

CREATE TABLE [BoxGroupApplications] (
    [BoxGroupAppUploadID] int NOT NULL IDENTITY,
    [BoxGroupID] int NOT NULL,
    [FileManagementBlobHeadID] bigint NOT NULL,
    [UpdatePending] bit NOT NULL,
    CONSTRAINT [PK_BoxGroupApplications] PRIMARY KEY ([BoxGroupAppUploadID]),
    CONSTRAINT [FK_BoxGroupAppUploads_Boxes] FOREIGN KEY ([BoxGroupID]) REFERENCES [BoxGroups] ([BoxGroupID]) ON DELETE CASCADE,
    CONSTRAINT [FK_BoxGroupAppUploads_FileManagementBlobHeads] FOREIGN KEY ([FileManagementBlobHeadID]) REFERENCES [FileManagementBlobHeads] ([FileManagementBlobHeadID]) ON DELETE CASCADE
);
GO

CREATE TABLE [BoxGroupScheduledUpdateHistory] (
    [BoxUpdateId] int NOT NULL IDENTITY,
    [BoxGroupID] int NOT NULL,
    [UserGroupID] int NOT NULL,
    [Message] nvarchar(max) NOT NULL,
    [Successful] bit NOT NULL,
    CONSTRAINT [PK_BoxGroupScheduledUpdateHistory] PRIMARY KEY ([BoxUpdateId]),
    CONSTRAINT [FK_BoxGroupScheduledUpdateHistory_BoxGroups] FOREIGN KEY ([BoxGroupID]) REFERENCES [BoxGroups] ([BoxGroupID]) ON DELETE CASCADE,
    CONSTRAINT [FK_BoxGroupScheduledUpdateHistory_UserGroups] FOREIGN KEY ([UserGroupID]) REFERENCES [UserGroups] ([UserGroupID]) ON DELETE CASCADE
);
GO

CREATE TABLE [BoxGroupScheduledUpdates] (
    [BoxGroupScheduledUpdateID] int NOT NULL IDENTITY,
    [BoxGroupID] int NOT NULL,
    [DateTime] datetime NOT NULL DEFAULT (getdate()),
    CONSTRAINT [PK_BoxGroupScheduledUpdates] PRIMARY KEY ([BoxGroupScheduledUpdateID]),
    CONSTRAINT [FK_BoxGroupScheduledUpdates_BoxGroups] FOREIGN KEY ([BoxGroupID]) REFERENCES [BoxGroups] ([BoxGroupID]) ON DELETE CASCADE
);
GO

CREATE TABLE [BoxGroupUptimeSchedules] (
    [BoxGroupUptimeScheduleID] int NOT NULL IDENTITY,
    [BoxGroupID] int NOT NULL,
    [ShutDownTimes] nvarchar(max) NOT NULL,
    [StartUpTimes] nvarchar(max) NOT NULL,
    CONSTRAINT [PK_BoxGroupUptimeSchedules] PRIMARY KEY ([BoxGroupUptimeScheduleID]),
    CONSTRAINT [FK_UptimeSchedules_BoxGroups] FOREIGN KEY ([BoxGroupID]) REFERENCES [BoxGroups] ([BoxGroupID]) ON DELETE CASCADE
);
GO

CREATE TABLE [BoxScheduledAppUploads] (
    [BoxScheduledAppUploadID] int NOT NULL IDENTITY,
    [BoxID] int NOT NULL,
    [BoxGroupID] int NOT NULL,
    [FileManagementBlobHeadID] bigint NOT NULL,
    [DateTime] datetime NOT NULL DEFAULT ((getdate())),
    [UploadDefinedVariables] nvarchar(max) NULL,
    CONSTRAINT [PK_BoxScheduledAppUploads] PRIMARY KEY ([BoxScheduledAppUploadID]),
    CONSTRAINT [FK_BoxScheduledAppUploads_BoxGroups] FOREIGN KEY ([BoxGroupID]) REFERENCES [BoxGroups] ([BoxGroupID]) ON DELETE CASCADE,
    CONSTRAINT [FK_BoxScheduledAppUploads_Boxes] FOREIGN KEY ([BoxID]) REFERENCES [Boxes] ([BoxID]) ON DELETE CASCADE,
    CONSTRAINT [FK_BoxScheduledAppUploads_FileManagementBlobHeads] FOREIGN KEY ([FileManagementBlobHeadID]) REFERENCES [FileManagementBlobHeads] ([FileManagementBlobHeadID]) ON DELETE CASCADE
);
GO

CREATE TABLE [UserBoxGroupPreferences] (
    [UserBoxGroupPreferenceID] int NOT NULL IDENTITY,
    [UserId] int NOT NULL,
    [BoxGroupId] int NOT NULL,
    [GroupExpanded] bit NOT NULL,
    CONSTRAINT [PK_UserBoxGroupPreferences] PRIMARY KEY ([UserBoxGroupPreferenceID]),
    CONSTRAINT [FK_UserBoxGroupPreferences_BoxGroups] FOREIGN KEY ([BoxGroupId]) REFERENCES [BoxGroups] ([BoxGroupID]) ON DELETE CASCADE,
    CONSTRAINT [FK_UserBoxGroupPreferences_Users] FOREIGN KEY ([UserId]) REFERENCES [Users] ([UserID]) ON DELETE CASCADE
);
GO

CREATE TABLE [UserGroupBoxes] (
    [UserGroupBoxID] int NOT NULL IDENTITY,
    [UserGroupID] int NOT NULL,
    [BoxID] int NOT NULL,
    [BoxGroupID] int NOT NULL,
    [Username] nvarchar(100) NULL,
    [Password] nvarchar(100) NULL,
    [IsWindowsAdminUser] bit NULL,
    CONSTRAINT [PK_UserGroupBoxes] PRIMARY KEY ([UserGroupBoxID]),
    CONSTRAINT [FK_UserGroupBoxes_BoxGroups] FOREIGN KEY ([BoxGroupID]) REFERENCES [BoxGroups] ([BoxGroupID]),
    CONSTRAINT [FK_UserGroupBoxes_Boxes] FOREIGN KEY ([BoxID]) REFERENCES [Boxes] ([BoxID]),
    CONSTRAINT [FK_UserGroupBoxes_UserGroups] FOREIGN KEY ([UserGroupID]) REFERENCES [UserGroups] ([UserGroupID])
);
GO

CREATE TABLE [HubFlows] (
    [HubFlowID] int NOT NULL IDENTITY,
    [HubFlowProjectID] int NOT NULL,
    [Name] nvarchar(max) NOT NULL,
    [ProjectFlowID] nvarchar(max) NOT NULL,
    [LastStarted] datetime2 NULL,
    CONSTRAINT [PK_HubFlows] PRIMARY KEY ([HubFlowID]),
    CONSTRAINT [FK_HubFlows_HubFlowProjects] FOREIGN KEY ([HubFlowProjectID]) REFERENCES [HubFlowProjects] ([HubFlowProjectID]) ON DELETE CASCADE
);
GO

CREATE TABLE [UserGroupHubFlowProjects] (
    [UserGroupHubFlowProjectID] int NOT NULL IDENTITY,
    [UserGroupID] int NOT NULL,
    [HubFlowProjectID] int NOT NULL,
    CONSTRAINT [PK_UserGroupHubFlowProjects] PRIMARY KEY ([UserGroupHubFlowProjectID]),
    CONSTRAINT [FK_UserGroupHubFlowProjects_HubFlowProjects] FOREIGN KEY ([HubFlowProjectID]) REFERENCES [HubFlowProjects] ([HubFlowProjectID]) ON DELETE CASCADE,
    CONSTRAINT [FK_UserGroupHubFlowProjects_UserGroups] FOREIGN KEY ([UserGroupID]) REFERENCES [UserGroups] ([UserGroupID]) ON DELETE CASCADE
);
GO

CREATE TABLE [EmailNotifications] (
    [EmailNotificationID] int NOT NULL IDENTITY,
    [EmailNotificationSettingID] int NOT NULL,
    [NotificationID] int NOT NULL,
    [SendResult] bit NOT NULL DEFAULT CAST(1 AS bit),
    [SendRetries] int NOT NULL DEFAULT 0,
    [SendErrorMessage] nvarchar(max) NULL,
    [CreateTime] datetime NOT NULL DEFAULT (getdate()),
    CONSTRAINT [PK_EmailNotifications] PRIMARY KEY ([EmailNotificationID]),
    CONSTRAINT [FK_EmailNotifications_EmailNotificationSettings] FOREIGN KEY ([EmailNotificationSettingID]) REFERENCES [EmailNotificationSettings] ([EmailNotificationSettingID]) ON DELETE CASCADE,
    CONSTRAINT [FK_EmailNotifications_Notifications] FOREIGN KEY ([NotificationID]) REFERENCES [Notifications] ([NotificationID]) ON DELETE SET NULL
);
GO

CREATE TABLE [ObdenixLinkInstances] (
    [ObdenixLinkInstanceID] int NOT NULL IDENTITY,
    [ObdenixLinkProjectID] int NOT NULL,
    [InstanceID] nvarchar(40) NOT NULL,
    [Name] nvarchar(max) NULL,
    [IsActive] bit NOT NULL,
    [CreatedAt] datetime NOT NULL DEFAULT ((getdate())),
    [LastActivated] datetime NULL,
    [AccessCode] nvarchar(5) NULL,
    CONSTRAINT [PK_ObdenixLinkInstances] PRIMARY KEY ([ObdenixLinkInstanceID]),
    CONSTRAINT [FK_ObdenixLinkInstances_ObdenixLinkProjects] FOREIGN KEY ([ObdenixLinkProjectID]) REFERENCES [ObdenixLinkProjects] ([ObdenixLinkProjectID]) ON DELETE CASCADE
);
GO

CREATE TABLE [UserGroupObdenixLinkProjects] (
    [UserGroupObdenixLinkProjectID] int NOT NULL IDENTITY,
    [UserGroupID] int NOT NULL,
    [ObdenixLinkProjectID] int NOT NULL,
    CONSTRAINT [PK_UserGroupObdenixLinkProjects] PRIMARY KEY ([UserGroupObdenixLinkProjectID]),
    CONSTRAINT [FK_UserGroupObdenixLinkProjects_ObdenixLinkProjects] FOREIGN KEY ([ObdenixLinkProjectID]) REFERENCES [ObdenixLinkProjects] ([ObdenixLinkProjectID]) ON DELETE CASCADE,
    CONSTRAINT [FK_UserGroupObdenixLinkProjects_UserGroups] FOREIGN KEY ([UserGroupID]) REFERENCES [UserGroups] ([UserGroupID]) ON DELETE CASCADE
);
GO

CREATE TABLE [UserGroupSharedVariableLists] (
    [UserGroupSharedVariableListID] int NOT NULL IDENTITY,
    [UserGroupID] int NOT NULL,
    [SharedVariableListID] int NOT NULL,
    [SharedVariableListGroupID] int NULL,
    CONSTRAINT [PK_UserGroupSharedVariableLists] PRIMARY KEY ([UserGroupSharedVariableListID]),
    CONSTRAINT [FK_UserGroupSharedVariableLists_SharedVariableListGroups] FOREIGN KEY ([SharedVariableListGroupID]) REFERENCES [SharedVariableListGroups] ([SharedVariableListGroupID]) ON DELETE SET NULL,
    CONSTRAINT [FK_UserGroupSharedVariableLists_SharedVariableLists] FOREIGN KEY ([SharedVariableListID]) REFERENCES [SharedVariableLists] ([SharedVariableListID]),
    CONSTRAINT [FK_UserGroupSharedVariableLists_UserGroups] FOREIGN KEY ([UserGroupID]) REFERENCES [UserGroups] ([UserGroupID])
);
GO

CREATE TABLE [BoxPermissions] (
    [BoxPermissionId] int NOT NULL IDENTITY,
    [UserGroupBoxId] int NOT NULL,
    [ManageUsers] bit NOT NULL DEFAULT CAST(0 AS bit),
    [ManageLogs] bit NOT NULL DEFAULT CAST(0 AS bit),
    [ManageApplications] bit NOT NULL DEFAULT CAST(0 AS bit),
    [ReadData] bit NOT NULL DEFAULT CAST(0 AS bit),
    [WriteData] bit NOT NULL DEFAULT CAST(0 AS bit),
    [SetProperties] bit NOT NULL DEFAULT CAST(0 AS bit),
    [SetResources] bit NOT NULL DEFAULT CAST(0 AS bit),
    [TakeScreenshot] bit NOT NULL DEFAULT CAST(0 AS bit),
    [SystemSettings] bit NOT NULL DEFAULT CAST(0 AS bit),
    [AllowCloudCommunication] bit NOT NULL DEFAULT CAST(0 AS bit),
    CONSTRAINT [PK_BoxPermissions] PRIMARY KEY ([BoxPermissionId]),
    CONSTRAINT [FK_BoxPermissions_UserGroupBoxes_UserGroupBoxId] FOREIGN KEY ([UserGroupBoxId]) REFERENCES [UserGroupBoxes] ([UserGroupBoxID]) ON DELETE CASCADE
);
GO

CREATE TABLE [HubFlowOutputLists] (
    [HubFlowOutputListID] int NOT NULL IDENTITY,
    [HubFlowID] int NULL,
    [OutputListDBObjectID] int NOT NULL,
    [OutputListDBObjectName] nvarchar(250) NULL,
    [DbObjectName] AS (object_name([OutputListDBObjectID])),
    [DataName] nvarchar(max) NOT NULL,
    CONSTRAINT [PK_HubFlowOutputLists] PRIMARY KEY ([HubFlowOutputListID]),
    CONSTRAINT [FK_HubFlowOutputLists_HubFlows] FOREIGN KEY ([HubFlowID]) REFERENCES [HubFlows] ([HubFlowID])
);
GO

CREATE TABLE [HubFlowTriggerUserPreferences] (
    [HubFlowTriggerUserPreferenceID] int NOT NULL IDENTITY,
    [UserID] int NOT NULL,
    [HubFlowID] int NOT NULL,
    [LastUsedTriggerFunctionName] nvarchar(500) NULL,
    [LastUsedParameters] nvarchar(max) NULL,
    CONSTRAINT [PK_HubFlowTriggerUserPreferences] PRIMARY KEY ([HubFlowTriggerUserPreferenceID]),
    CONSTRAINT [UQ_HubFlowTriggerUserPreferences_UserID_HubFlowID] UNIQUE ([UserID], [HubFlowID]),
    CONSTRAINT [FK_HubFlowTriggerUserPreferences_HubFlows] FOREIGN KEY ([HubFlowID]) REFERENCES [HubFlows] ([HubFlowID]) ON DELETE CASCADE,
    CONSTRAINT [FK_HubFlowTriggerUserPreferences_Users] FOREIGN KEY ([UserID]) REFERENCES [Users] ([UserID]) ON DELETE CASCADE
);
GO

CREATE TABLE [ObdenixLinkClientConnections] (
    [ObdenixLinkClientConnectionID] bigint NOT NULL IDENTITY,
    [ObdenixLinkInstanceID] int NOT NULL,
    [ObdenixLinkDeviceID] int NOT NULL,
    [ConnectedAt] datetime NOT NULL DEFAULT ((getutcdate())),
    [DisconnectedAt] datetime NULL,
    [OpenSessions] int NOT NULL DEFAULT 0,
    [WasDenied] bit NOT NULL DEFAULT CAST(0 AS bit),
    [UserID] int NULL,
    CONSTRAINT [PK_ObdenixLinkClientConnections] PRIMARY KEY ([ObdenixLinkClientConnectionID]),
    CONSTRAINT [FK_ObdenixLinkClientConnections_ObdenixLinkDevices] FOREIGN KEY ([ObdenixLinkDeviceID]) REFERENCES [ObdenixLinkDevices] ([ObdenixLinkDeviceID]) ON DELETE CASCADE,
    CONSTRAINT [FK_ObdenixLinkClientConnections_ObdenixLinkInstances] FOREIGN KEY ([ObdenixLinkInstanceID]) REFERENCES [ObdenixLinkInstances] ([ObdenixLinkInstanceID]) ON DELETE CASCADE,
    CONSTRAINT [FK_ObdenixLinkClientConnections_Users] FOREIGN KEY ([UserID]) REFERENCES [Users] ([UserID]) ON DELETE SET NULL
);
GO

CREATE TABLE [ObdenixLinkInstanceVariables] (
    [ObdenixLinkInstanceVariableID] bigint NOT NULL IDENTITY,
    [ObdenixLinkInstanceID] int NOT NULL,
    [Name] nvarchar(200) NOT NULL,
    [Value] nvarchar(max) NULL,
    [UpdatedAt] datetime NOT NULL DEFAULT ((getutcdate())),
    CONSTRAINT [PK_ObdenixLinkInstanceVariables] PRIMARY KEY ([ObdenixLinkInstanceVariableID]),
    CONSTRAINT [FK_ObdenixLinkInstanceVariables_ObdenixLinkInstances] FOREIGN KEY ([ObdenixLinkInstanceID]) REFERENCES [ObdenixLinkInstances] ([ObdenixLinkInstanceID]) ON DELETE CASCADE
);
GO

CREATE TABLE [SharedVariableListPermissions] (
    [SharedVariableListPermissionsID] int NOT NULL IDENTITY,
    [UserGroupSharedVariableListID] int NULL,
    [CanDeleteRows] bit NOT NULL,
    [CanAddRows] bit NOT NULL,
    [CanModifyStructure] bit NOT NULL,
    [CanClear] bit NOT NULL,
    CONSTRAINT [PK_SharedVariableListPermissions] PRIMARY KEY ([SharedVariableListPermissionsID]),
    CONSTRAINT [FK_SharedVariableListPermissions_UserGroupSharedVariableLists] FOREIGN KEY ([UserGroupSharedVariableListID]) REFERENCES [UserGroupSharedVariableLists] ([UserGroupSharedVariableListID])
);
GO

CREATE TABLE [HubFlowOutputListColumnUserSettings] (
    [HubFlowOutputListColumnUserSettingID] int NOT NULL IDENTITY,
    [HubFlowOutputListId] int NOT NULL,
    [UserId] int NOT NULL,
    [ColumnName] nvarchar(max) NULL,
    [DisplayIndex] int NULL,
    [Width] int NOT NULL,
    [Visible] bit NOT NULL,
    [SortOrder] int NULL,
    [SortDirection] bit NOT NULL,
    CONSTRAINT [PK_HubFlowOutputListColumnUserSettings] PRIMARY KEY ([HubFlowOutputListColumnUserSettingID]),
    CONSTRAINT [FK_HubFlowOutputListColumnUserSettings_HubFlowOutputLists] FOREIGN KEY ([HubFlowOutputListId]) REFERENCES [HubFlowOutputLists] ([HubFlowOutputListID]),
    CONSTRAINT [FK_HubFlowOutputListColumnUserSettings_Users] FOREIGN KEY ([UserId]) REFERENCES [Users] ([UserID])
);
GO

CREATE TABLE [HubFlowOutputListUserSettings] (
    [HubFlowOutputListUserSettingID] int NOT NULL IDENTITY,
    [HubFlowOutputListId] int NOT NULL,
    [UserId] int NOT NULL,
    [RowsPerPage] int NULL,
    [FilterJson] nvarchar(max) NULL,
    CONSTRAINT [PK_HubFlowOutputListUserSettings] PRIMARY KEY ([HubFlowOutputListUserSettingID]),
    CONSTRAINT [FK_HubFlowOutputListUserSettings_HubFlowOutputLists] FOREIGN KEY ([HubFlowOutputListId]) REFERENCES [HubFlowOutputLists] ([HubFlowOutputListID]),
    CONSTRAINT [FK_HubFlowOutputListUserSettings_Users] FOREIGN KEY ([UserId]) REFERENCES [Users] ([UserID])
);
GO

CREATE TABLE [MqttVariables] (
    [MqttVariableID] int NOT NULL IDENTITY,
    [UserGroupId] int NOT NULL,
    [Topic] nvarchar(max) NOT NULL,
    [LastValue] nvarchar(max) NULL,
    [DataType] nvarchar(max) NOT NULL,
    [Timestamp] datetime NOT NULL DEFAULT (getdate()),
    [SharedVariableListID] int NULL,
    [HubFlowOutputListId] int NULL,
    [RowKey] bigint NULL,
    [ColumnName] nvarchar(max) NULL,
    [AllowConstraintEmptyString] bit NULL,
    CONSTRAINT [PK_MqttVariables] PRIMARY KEY ([MqttVariableID]),
    CONSTRAINT [FK_MqttVariables_HubFlowOutputLists] FOREIGN KEY ([HubFlowOutputListId]) REFERENCES [HubFlowOutputLists] ([HubFlowOutputListID]) ON DELETE SET NULL,
    CONSTRAINT [FK_MqttVariables_SharedVariableLists] FOREIGN KEY ([SharedVariableListID]) REFERENCES [SharedVariableLists] ([SharedVariableListID]) ON DELETE SET NULL,
    CONSTRAINT [FK_MqttVariables_UserGroups] FOREIGN KEY ([UserGroupId]) REFERENCES [UserGroups] ([UserGroupID]) ON DELETE CASCADE
);
GO

CREATE TABLE [SharedVariableListColumnPermissions] (
    [SharedVariableListColumnPermissionsID] int NOT NULL IDENTITY,
    [SharedVariableListPermissionsID] int NULL,
    [ColumnName] nvarchar(max) NULL,
    [IsReadOnly] bit NOT NULL,
    CONSTRAINT [PK_SharedVariableListColumnPermissions] PRIMARY KEY ([SharedVariableListColumnPermissionsID]),
    CONSTRAINT [FK_SharedVariableListColumnPermissions_SharedVariableListPermissions] FOREIGN KEY ([SharedVariableListPermissionsID]) REFERENCES [SharedVariableListPermissions] ([SharedVariableListPermissionsID])
);
GO

CREATE TABLE [MqttDataExchangeVariableConfigs] (
    [MqttDataExchangeVariableConfigID] int NOT NULL IDENTITY,
    [MqttVariableID] int NOT NULL,
    [Topic] nvarchar(max) NULL,
    [QoS] int NOT NULL,
    [Retain] bit NOT NULL,
    CONSTRAINT [PK_MqttDataExchangeVariableConfigs] PRIMARY KEY ([MqttDataExchangeVariableConfigID]),
    CONSTRAINT [FK_MqttDataExchangeVariableConfigs_MqttVariables] FOREIGN KEY ([MqttVariableID]) REFERENCES [MqttVariables] ([MqttVariableID]) ON DELETE CASCADE
);
GO

CREATE TABLE [MqttVariableNumberConstraints] (
    [MqttVariableNumberConstraintID] int NOT NULL IDENTITY,
    [MqttVariableId] int NOT NULL,
    [MinValue] nvarchar(max) NULL,
    [MaxValue] nvarchar(max) NULL,
    [TickSize] nvarchar(max) NULL,
    CONSTRAINT [PK_MqttVariableNumberConstraints] PRIMARY KEY ([MqttVariableNumberConstraintID]),
    CONSTRAINT [FK_MqttNumberConstraints_MqttVariables] FOREIGN KEY ([MqttVariableId]) REFERENCES [MqttVariables] ([MqttVariableID]) ON DELETE CASCADE
);
GO

CREATE TABLE [MqttVariableRegexConstraints] (
    [MqttVariableRegexConstraintId] int NOT NULL IDENTITY,
    [MqttVariableId] int NOT NULL,
    [Regex] nvarchar(max) NULL,
    CONSTRAINT [PK_MqttVariableRegexConstraints] PRIMARY KEY ([MqttVariableRegexConstraintId]),
    CONSTRAINT [FK_MqttVariableRegexConstraints_MqttVariables_MqttVariableId] FOREIGN KEY ([MqttVariableId]) REFERENCES [MqttVariables] ([MqttVariableID]) ON DELETE CASCADE
);
GO

CREATE TABLE [MqttVariableStringConstraints] (
    [MqttVariableStringConstraintID] int NOT NULL IDENTITY,
    [MqttVariableId] int NOT NULL,
    [Value] nvarchar(max) NOT NULL,
    CONSTRAINT [PK_MqttVariableStringConstraints] PRIMARY KEY ([MqttVariableStringConstraintID]),
    CONSTRAINT [FK_MqttStringConstraints_MqttVariables] FOREIGN KEY ([MqttVariableId]) REFERENCES [MqttVariables] ([MqttVariableID]) ON DELETE CASCADE
);
GO

CREATE INDEX [IX_ApiKeys_UserGroupID] ON [dbo].[ApiKeys] ([UserGroupID]);
GO

CREATE UNIQUE INDEX [IX_BoxGroupApplications_BoxGroupID] ON [BoxGroupApplications] ([BoxGroupID]);
GO

CREATE INDEX [IX_BoxGroupApplications_FileManagementBlobHeadID] ON [BoxGroupApplications] ([FileManagementBlobHeadID]);
GO

CREATE INDEX [IX_BoxGroups_UserGroupID] ON [BoxGroups] ([UserGroupID]);
GO

CREATE INDEX [IX_BoxGroupScheduledUpdateHistory_BoxGroupID] ON [BoxGroupScheduledUpdateHistory] ([BoxGroupID]);
GO

CREATE INDEX [IX_BoxGroupScheduledUpdateHistory_UserGroupID] ON [BoxGroupScheduledUpdateHistory] ([UserGroupID]);
GO

CREATE UNIQUE INDEX [IX_BoxGroupScheduledUpdates_BoxGroupID] ON [BoxGroupScheduledUpdates] ([BoxGroupID]);
GO

CREATE UNIQUE INDEX [IX_BoxGroupUptimeSchedules_BoxGroupID] ON [BoxGroupUptimeSchedules] ([BoxGroupID]);
GO

CREATE UNIQUE INDEX [IX_BoxPermissions_UserGroupBoxId] ON [BoxPermissions] ([UserGroupBoxId]);
GO

CREATE INDEX [IX_BoxScheduledAppUploads_BoxGroupID] ON [BoxScheduledAppUploads] ([BoxGroupID]);
GO

CREATE UNIQUE INDEX [IX_BoxScheduledAppUploads_BoxID] ON [BoxScheduledAppUploads] ([BoxID]);
GO

CREATE INDEX [IX_BoxScheduledAppUploads_FileManagementBlobHeadID] ON [BoxScheduledAppUploads] ([FileManagementBlobHeadID]);
GO

CREATE INDEX [IX_BoxStateLogs] ON [BoxStateLogs] ([LogDate]);
GO

CREATE INDEX [IX_BoxStateLogs_BoxID] ON [BoxStateLogs] ([BoxID]);
GO

CREATE INDEX [IX_BoxStates_BoxId] ON [BoxStates] ([BoxId]);
GO

CREATE UNIQUE INDEX [IX_BoxTrustRequests_DeviceId] ON [BoxTrustRequests] ([DeviceId]) WHERE [DeviceId] IS NOT NULL;
GO

CREATE INDEX [IX_BoxTrustRequests_UserId] ON [BoxTrustRequests] ([UserId]);
GO

CREATE INDEX [IX_EmailNotifications_EmailNotificationSettingID] ON [EmailNotifications] ([EmailNotificationSettingID]);
GO

CREATE INDEX [IX_EmailNotifications_NotificationID] ON [EmailNotifications] ([NotificationID]);
GO

CREATE INDEX [IX_EmailNotificationSettings_UserGroupID] ON [EmailNotificationSettings] ([UserGroupID]);
GO

CREATE INDEX [IX_FileManagementBlobs_FileManagementBlobHeadID] ON [FileManagementBlobs] ([FileManagementBlobHeadID]);
GO

CREATE INDEX [IX_FileManagementUserGroupAccessRights_FileManagementBlobHeadID] ON [FileManagementUserGroupAccessRights] ([FileManagementBlobHeadID]);
GO

CREATE INDEX [IX_FileManagementUserGroupAccessRights_UserGroupID] ON [FileManagementUserGroupAccessRights] ([UserGroupID]);
GO

CREATE INDEX [IX_HubFlowOutputListColumnUserSettings_HubFlowOutputListId] ON [HubFlowOutputListColumnUserSettings] ([HubFlowOutputListId]);
GO

CREATE INDEX [IX_HubFlowOutputListColumnUserSettings_UserId] ON [HubFlowOutputListColumnUserSettings] ([UserId]);
GO

CREATE INDEX [IX_HubFlowOutputLists_HubFlowID] ON [HubFlowOutputLists] ([HubFlowID]);
GO

CREATE INDEX [IX_HubFlowOutputListUserSettings_HubFlowOutputListId] ON [HubFlowOutputListUserSettings] ([HubFlowOutputListId]);
GO

CREATE INDEX [IX_HubFlowOutputListUserSettings_UserId] ON [HubFlowOutputListUserSettings] ([UserId]);
GO

CREATE UNIQUE INDEX [IX_HubFlowProjects_ApplicationID] ON [HubFlowProjects] ([ApplicationID]);
GO

CREATE INDEX [IX_HubFlowProjects_LastUpdatedByUserGroupID] ON [HubFlowProjects] ([LastUpdatedByUserGroupID]);
GO

CREATE INDEX [IX_HubFlows_HubFlowProjectID] ON [HubFlows] ([HubFlowProjectID]);
GO

CREATE INDEX [IX_HubFlowTriggerUserPreferences_HubFlowID] ON [HubFlowTriggerUserPreferences] ([HubFlowID]);
GO

CREATE INDEX [IX_McpOauthTokens_UserGroupId] ON [McpOauthTokens] ([UserGroupId]);
GO

CREATE UNIQUE INDEX [IX_MqttDataExchangeListConfigs_SharedVariableListID] ON [MqttDataExchangeListConfigs] ([SharedVariableListID]);
GO

CREATE UNIQUE INDEX [IX_MqttDataExchangeVariableConfigs_MqttVariableID] ON [MqttDataExchangeVariableConfigs] ([MqttVariableID]);
GO

CREATE UNIQUE INDEX [IX_MqttVariableNumberConstraints_MqttVariableId] ON [MqttVariableNumberConstraints] ([MqttVariableId]);
GO

CREATE UNIQUE INDEX [IX_MqttVariableRegexConstraints_MqttVariableId] ON [MqttVariableRegexConstraints] ([MqttVariableId]);
GO

CREATE INDEX [IX_MqttVariables_HubFlowOutputListId] ON [MqttVariables] ([HubFlowOutputListId]);
GO

CREATE INDEX [IX_MqttVariables_SharedVariableListID] ON [MqttVariables] ([SharedVariableListID]);
GO

CREATE INDEX [IX_MqttVariables_UserGroupId] ON [MqttVariables] ([UserGroupId]);
GO

CREATE INDEX [IX_MqttVariableStringConstraints_MqttVariableId] ON [MqttVariableStringConstraints] ([MqttVariableId]);
GO

CREATE INDEX [IX_Notifications_UserGroupID] ON [Notifications] ([UserGroupID]);
GO

CREATE INDEX [IX_ObdenixLinkClientConnections_Instance_ConnectedAt] ON [ObdenixLinkClientConnections] ([ObdenixLinkInstanceID], [ConnectedAt]);
GO

CREATE INDEX [IX_ObdenixLinkClientConnections_ObdenixLinkDeviceID] ON [ObdenixLinkClientConnections] ([ObdenixLinkDeviceID]);
GO

CREATE INDEX [IX_ObdenixLinkClientConnections_UserID] ON [ObdenixLinkClientConnections] ([UserID]);
GO

CREATE UNIQUE INDEX [UX_ObdenixLinkClientConnections_Instance_DeviceID] ON [ObdenixLinkClientConnections] ([ObdenixLinkInstanceID], [ObdenixLinkDeviceID]);
GO

CREATE UNIQUE INDEX [UX_ObdenixLinkDevices_DeviceKey] ON [ObdenixLinkDevices] ([DeviceKey]);
GO

CREATE UNIQUE INDEX [UX_ObdenixLinkDevices_PairingCode] ON [ObdenixLinkDevices] ([PairingCode]);
GO

CREATE UNIQUE INDEX [IX_ObdenixLinkInstances_InstanceID] ON [ObdenixLinkInstances] ([InstanceID]);
GO

CREATE INDEX [IX_ObdenixLinkInstances_ObdenixLinkProjectID] ON [ObdenixLinkInstances] ([ObdenixLinkProjectID]);
GO

CREATE UNIQUE INDEX [UX_ObdenixLinkInstanceVariables_Instance_Name] ON [ObdenixLinkInstanceVariables] ([ObdenixLinkInstanceID], [Name]);
GO

CREATE UNIQUE INDEX [IX_ObdenixLinkProjects_ApplicationID] ON [ObdenixLinkProjects] ([ApplicationID]);
GO

CREATE INDEX [IX_ObdenixLinkProjects_LastUpdatedByUserGroupID] ON [ObdenixLinkProjects] ([LastUpdatedByUserGroupID]);
GO

CREATE INDEX [IX_ObdenixLinkProjects_SourceBlobHeadID] ON [ObdenixLinkProjects] ([SourceBlobHeadID]);
GO

CREATE INDEX [IX_ObdenixLinkUserTokens_UserID] ON [ObdenixLinkUserTokens] ([UserID]);
GO

CREATE UNIQUE INDEX [UX_ObdenixLinkUserTokens_TokenKey] ON [ObdenixLinkUserTokens] ([TokenKey]);
GO

CREATE INDEX [IX_PushNotificationSubscriptions_UserGroupID] ON [PushNotificationSubscriptions] ([UserGroupID]);
GO

CREATE INDEX [IX_PushNotificationSubscriptions_UserId] ON [PushNotificationSubscriptions] ([UserId]);
GO

CREATE INDEX [IX_RefreshTokens_BoxId] ON [RefreshTokens] ([BoxId]);
GO

CREATE INDEX [IX_RefreshTokens_UserGroupId] ON [RefreshTokens] ([UserGroupId]);
GO

CREATE INDEX [IX_RefreshTokens_UserId] ON [RefreshTokens] ([UserId]);
GO

CREATE INDEX [IX_Sessions_UserID] ON [Sessions] ([UserID]);
GO

CREATE UNIQUE INDEX [IX_Settings] ON [Settings] ([SettingName]);
GO

CREATE INDEX [IX_SharedConnections_OwnerUserID] ON [SharedConnections] ([OwnerUserID]);
GO

CREATE INDEX [IX_SharedConnections_SharedConnectionTypeID] ON [SharedConnections] ([SharedConnectionTypeID]);
GO

CREATE INDEX [IX_SharedVariableListColumnPermissions_SharedVariableListPermissionsID] ON [SharedVariableListColumnPermissions] ([SharedVariableListPermissionsID]);
GO

CREATE INDEX [IX_SharedVariableListColumnUserSettings_SharedVariableListId] ON [SharedVariableListColumnUserSettings] ([SharedVariableListId]);
GO

CREATE INDEX [IX_SharedVariableListColumnUserSettings_UserId] ON [SharedVariableListColumnUserSettings] ([UserId]);
GO

CREATE INDEX [IX_SharedVariableListColumnValidations_SharedVariableListId] ON [SharedVariableListColumnValidations] ([SharedVariableListId]);
GO

CREATE INDEX [IX_SharedVariableListColumnValidations_ValidationListID] ON [SharedVariableListColumnValidations] ([ValidationListID]);
GO

CREATE INDEX [IX_SharedVariableListGroups_UserGroupID] ON [SharedVariableListGroups] ([UserGroupID]);
GO

CREATE UNIQUE INDEX [IX_SharedVariableListPermissions_UserGroupSharedVariableListID] ON [SharedVariableListPermissions] ([UserGroupSharedVariableListID]) WHERE [UserGroupSharedVariableListID] IS NOT NULL;
GO

CREATE INDEX [IX_SharedVariableLists_OwnerUserID] ON [SharedVariableLists] ([OwnerUserID]);
GO

CREATE INDEX [IX_SharedVariableListUserSettings_SharedVariableListId] ON [SharedVariableListUserSettings] ([SharedVariableListId]);
GO

CREATE INDEX [IX_SharedVariableListUserSettings_UserId] ON [SharedVariableListUserSettings] ([UserId]);
GO

CREATE INDEX [IX_TestSyncUserGroups_UserGroupId] ON [TestSyncUserGroups] ([UserGroupId]);
GO

CREATE INDEX [IX_UserBoxGroupPreferences_BoxGroupId] ON [UserBoxGroupPreferences] ([BoxGroupId]);
GO

CREATE INDEX [IX_UserBoxGroupPreferences_UserId] ON [UserBoxGroupPreferences] ([UserId]);
GO

CREATE INDEX [IX_UserGroupAccessRights_AccessRightId] ON [UserGroupAccessRights] ([AccessRightId]);
GO

CREATE INDEX [IX_UserGroupAccessRights_UserGroupId] ON [UserGroupAccessRights] ([UserGroupId]);
GO

CREATE INDEX [IX_UserGroupBoxes_BoxGroupID] ON [UserGroupBoxes] ([BoxGroupID]);
GO

CREATE INDEX [IX_UserGroupBoxes_BoxID] ON [UserGroupBoxes] ([BoxID]);
GO

CREATE INDEX [IX_UserGroupBoxes_UserGroupID] ON [UserGroupBoxes] ([UserGroupID]);
GO

CREATE INDEX [IX_UserGroupChanges_UserGroupId] ON [UserGroupChanges] ([UserGroupId]);
GO

CREATE INDEX [IX_UserGroupHubFlowProjects_HubFlowProjectID] ON [UserGroupHubFlowProjects] ([HubFlowProjectID]);
GO

CREATE INDEX [IX_UserGroupHubFlowProjects_UserGroupID] ON [UserGroupHubFlowProjects] ([UserGroupID]);
GO

CREATE INDEX [IX_UserGroupObdenixLinkProjects_ObdenixLinkProjectID] ON [UserGroupObdenixLinkProjects] ([ObdenixLinkProjectID]);
GO

CREATE INDEX [IX_UserGroupObdenixLinkProjects_UserGroupID] ON [UserGroupObdenixLinkProjects] ([UserGroupID]);
GO

CREATE INDEX [IX_UserGroups_OwnerUserID] ON [UserGroups] ([OwnerUserID]);
GO

CREATE INDEX [IX_UserGroupSharedConnections_SharedConnectionID] ON [UserGroupSharedConnections] ([SharedConnectionID]);
GO

CREATE INDEX [IX_UserGroupSharedConnections_UserGroupID] ON [UserGroupSharedConnections] ([UserGroupID]);
GO

CREATE INDEX [IX_UserGroupSharedVariableLists_SharedVariableListGroupID] ON [UserGroupSharedVariableLists] ([SharedVariableListGroupID]);
GO

CREATE INDEX [IX_UserGroupSharedVariableLists_SharedVariableListID] ON [UserGroupSharedVariableLists] ([SharedVariableListID]);
GO

CREATE INDEX [IX_UserGroupSharedVariableLists_UserGroupID] ON [UserGroupSharedVariableLists] ([UserGroupID]);
GO

CREATE UNIQUE INDEX [ix_UserGroupID_UserID] ON [UserGroupUsers] ([UserGroupID], [UserID]);
GO

CREATE INDEX [IX_UserGroupUsers_UserID] ON [UserGroupUsers] ([UserID]);
GO

CREATE INDEX [IX_UserPreferences_UserId] ON [UserPreferences] ([UserId]);
GO

-- @BoxStates is a JSON array of {"BoxId": 5, "BoxState": "On"}: each box that exists gets its state row set.
CREATE PROCEDURE [dbo].[spr_BoxStates_Update]
    @BoxStates nvarchar(max)
AS
BEGIN
    SET NOCOUNT ON;

    MERGE [dbo].[BoxStates] AS target
    USING (
        SELECT j.[BoxId], j.[BoxState]
        FROM OPENJSON(@BoxStates) WITH ([BoxId] int '$.BoxId', [BoxState] nvarchar(max) '$.BoxState') AS j
        INNER JOIN [dbo].[Boxes] AS b ON b.[BoxID] = j.[BoxId]
    ) AS source
    ON target.[BoxId] = source.[BoxId]
    WHEN MATCHED THEN UPDATE SET [State] = source.[BoxState]
    WHEN NOT MATCHED THEN INSERT ([BoxId], [State]) VALUES (source.[BoxId], source.[BoxState]);
END
GO

UPDATE [dbo].[Version] SET [CurrentVersion] = '1.26.0.0';
INSERT INTO [dbo].[VersionHistory] ([ScriptFileName]) VALUES ('1.26.0.0.sql');
GO
