-- Run by DataBaseUpdateProcessor before the update scripts: the version tables it reads, on a new database at
-- version 0.0.0.0 so that every update script above it runs.

IF OBJECT_ID(N'[dbo].[Version]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Version] (
        [CurrentVersion] nvarchar(20) NOT NULL
    );

    INSERT INTO [dbo].[Version] ([CurrentVersion]) VALUES ('0.0.0.0');
END
GO

IF OBJECT_ID(N'[dbo].[VersionHistory]', N'U') IS NULL
    CREATE TABLE [dbo].[VersionHistory] (
        [VersionHistoryID] int NOT NULL IDENTITY,
        [ScriptFileName] nvarchar(250) NOT NULL,
        [CreatedDate] datetime NOT NULL DEFAULT ((getdate())),
        CONSTRAINT [PK_VersionHistory] PRIMARY KEY ([VersionHistoryID])
    );
GO
