-- Run by DataBaseUpdateProcessor at every start: each setting the HUB reads gets its row with the default value when
-- the row is missing. Blank folders are filled by the HUB with its default folders. No licence key is set.

INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'FileStorageRoot', '', 'PlainText' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'FileStorageRoot');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'HubFlowFolder', '', 'PlainText' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'HubFlowFolder');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'BoxUpdatePackageFolder', '', 'PlainText' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'BoxUpdatePackageFolder');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'ExternalHubUrl', '', 'PlainText' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'ExternalHubUrl');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'MQTTServerEnabled', 'No', 'YesNo' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'MQTTServerEnabled');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'MQTTServerPort', '1883', 'Integer' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'MQTTServerPort');
INSERT INTO Settings (SettingName, SettingValue, SettingType) SELECT 'MqttDataExchangeEnabled', 'No', 'YesNo' WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE SettingName = 'MqttDataExchangeEnabled');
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
