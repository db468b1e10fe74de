-- Run by DataBaseUpdateProcessor at every start: each setting the HUB reads gets its row with the default value when
-- the row is missing. Blank folders are filled by the HUB with its default folders; BoxUpdatePackageFolder has no row,
-- so that the box update processor falls back to its default folder. No licence key is set.

INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'FileStorageRoot', '', 'PlainText' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'FileStorageRoot');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'HubFlowFolder', '', 'PlainText' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'HubFlowFolder');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'ExternalHubUrl', '', 'PlainText' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'ExternalHubUrl');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'MQTTServerEnabled', 'No', 'YesNo' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'MQTTServerEnabled');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'MQTTServerPort', '1883', 'Integer' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'MQTTServerPort');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'MqttDataExchangeEnabled', 'No', 'YesNo' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'MqttDataExchangeEnabled');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'MqttDataExchangeBrokerUrl', '', 'PlainText' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'MqttDataExchangeBrokerUrl');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'MqttDataExchangePort', '1883', 'Integer' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'MqttDataExchangePort');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'MqttDataExchangeBaseTopic', '', 'PlainText' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'MqttDataExchangeBaseTopic');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'MqttDataExchangeAuthType', 'None', 'PlainText' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'MqttDataExchangeAuthType');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'MqttDataExchangeUsername', '', 'PlainText' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'MqttDataExchangeUsername');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'MqttDataExchangePassword', '', 'PlainText' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'MqttDataExchangePassword');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'MqttDataExchangeCertificate', '', 'PlainText' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'MqttDataExchangeCertificate');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'MqttDataExchangeCertificatePassword', '', 'PlainText' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'MqttDataExchangeCertificatePassword');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'MqttDataExchangeServerCertificate', '', 'PlainText' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'MqttDataExchangeServerCertificate');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'MqttDataExchangeUseTls', 'No', 'YesNo' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'MqttDataExchangeUseTls');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'IsTestHub', 'No', 'YesNo' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'IsTestHub');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'FileStorageLimit', '10', 'Float' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'FileStorageLimit');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'FileStorageVersionLimit', '10', 'Integer' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'FileStorageVersionLimit');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'BoxScreenshotUpdateTimeInMinutes', '10', 'Integer' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'BoxScreenshotUpdateTimeInMinutes');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'BoxAccessTokenExpirationMinutes', '60', 'Integer' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'BoxAccessTokenExpirationMinutes');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'UserAccessTokenExpirationMinutes', '60', 'Integer' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'UserAccessTokenExpirationMinutes');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'JwtIssuer', 'ObdenixHub', 'PlainText' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'JwtIssuer');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'JwtAudience', 'ObdenixHub', 'PlainText' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'JwtAudience');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'BoxAutoUpdate', 'No', 'YesNo' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'BoxAutoUpdate');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'DeactivateUnauthorizedBoxes', 'No', 'YesNo' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'DeactivateUnauthorizedBoxes');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'UseDeviceHostnames', 'No', 'YesNo' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'UseDeviceHostnames');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'ForceHttps', 'No', 'YesNo' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'ForceHttps');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'SendEmailOnBoxStateChange', 'No', 'YesNo' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'SendEmailOnBoxStateChange');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'BoxStateNotificationEmail', '', 'PlainText' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'BoxStateNotificationEmail');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'SMTPServer', '', 'PlainText' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'SMTPServer');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'SMTPServerPort', '25', 'Integer' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'SMTPServerPort');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'SMTPServerUserName', '', 'PlainText' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'SMTPServerUserName');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'SMTPServerPassword', '', 'PlainText' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'SMTPServerPassword');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'AlertsSMTPServer', '', 'PlainText' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'AlertsSMTPServer');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'AlertsSMTPServerPort', '25', 'Integer' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'AlertsSMTPServerPort');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'AlertsSMTPServerUserName', '', 'PlainText' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'AlertsSMTPServerUserName');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'AlertsSMTPServerPassword', '', 'PlainText' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'AlertsSMTPServerPassword');
GO

-- The access rights the code checks: one row per AccessRightEnum member, its value as id and its name as name.
INSERT INTO AccessRights (AccessRightId, Name) SELECT 0, 'SuperAdmin' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 0);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 1, 'Admin' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 1);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 2, 'Application' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 2);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 3, 'SystemInformation' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 3);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 4, 'Connections' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 4);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 5, 'Lists' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 5);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 6, 'Variables' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 6);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 7, 'Users' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 7);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 8, 'Alerts' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 8);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 9, 'Settings' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 9);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 11, 'ManageHubFlows' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 11);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 12, 'Files' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 12);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 13, 'MqttDataExchange' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 13);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 14, 'ManageObdenixLinks' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 14);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 15, 'Everything' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 15);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 16, 'FlowsManageLists' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 16);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 17, 'FlowsManageVariables' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 17);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 18, 'UserGroupAdministrator' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 18);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 19, 'UserAccountAdministrator' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 19);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 20, 'DataProtectionAdministrator' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 20);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 21, 'BoxesManage' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 21);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 22, 'ManageAll' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 22);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 23, 'BoxesManageUserGroup' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 23);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 24, 'AddUserGroups' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 24);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 25, 'AP_BoxTrust' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 25);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 26, 'APIWebModules' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 26);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 27, 'AllowNotAssignedUserAccessNotifications' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 27);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 28, 'AllowNotAssignedUserAccessProcesses' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 28);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 29, 'ApiKeys' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 29);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 30, 'BoxGroups' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 30);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 31, 'Create' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 31);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 32, 'DataAdministration' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 32);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 33, 'DataReadOnly' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 33);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 34, 'Delete' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 34);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 35, 'FlowUse' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 35);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 36, 'Flows' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 36);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 37, 'InUseByServer' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 37);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 38, 'IotDashboard' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 38);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 39, 'None' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 39);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 40, 'PbtUploadPublish' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 40);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 41, 'Read' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 41);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 42, 'Update' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 42);
INSERT INTO AccessRights (AccessRightId, Name) SELECT 43, 'WebModuleBoxes' WHERE NOT EXISTS (SELECT 1 FROM AccessRights WHERE AccessRightId = 43);
GO

-- The shared connection types, with the ids the Designer maps to its connection kinds (ObdenixHUBConnectionInfo.GetConnectionInfo).
INSERT INTO SharedConnectionTypes (SharedConnectionTypeID, TypeName) SELECT 1, 'Mail' WHERE NOT EXISTS (SELECT 1 FROM SharedConnectionTypes WHERE SharedConnectionTypeID = 1);
INSERT INTO SharedConnectionTypes (SharedConnectionTypeID, TypeName) SELECT 2, 'GenericOdbc' WHERE NOT EXISTS (SELECT 1 FROM SharedConnectionTypes WHERE SharedConnectionTypeID = 2);
INSERT INTO SharedConnectionTypes (SharedConnectionTypeID, TypeName) SELECT 3, 'Oracle' WHERE NOT EXISTS (SELECT 1 FROM SharedConnectionTypes WHERE SharedConnectionTypeID = 3);
INSERT INTO SharedConnectionTypes (SharedConnectionTypeID, TypeName) SELECT 4, 'SqlServer' WHERE NOT EXISTS (SELECT 1 FROM SharedConnectionTypes WHERE SharedConnectionTypeID = 4);
INSERT INTO SharedConnectionTypes (SharedConnectionTypeID, TypeName) SELECT 5, 'SapDirectRfc' WHERE NOT EXISTS (SELECT 1 FROM SharedConnectionTypes WHERE SharedConnectionTypeID = 5);
INSERT INTO SharedConnectionTypes (SharedConnectionTypeID, TypeName) SELECT 6, 'UrlResource' WHERE NOT EXISTS (SELECT 1 FROM SharedConnectionTypes WHERE SharedConnectionTypeID = 6);
INSERT INTO SharedConnectionTypes (SharedConnectionTypeID, TypeName) SELECT 7, 'NetworkShareFileDirectResource' WHERE NOT EXISTS (SELECT 1 FROM SharedConnectionTypes WHERE SharedConnectionTypeID = 7);
GO
