-- Makes the Hub's login a user of the Hub database (the connection's database) and a member of
-- db_owner, which the Hub needs to apply its update scripts at start. @login comes in as a parameter.
DECLARE @user sysname = (SELECT [name] FROM sys.database_principals WHERE [sid] = SUSER_SID(@login));
IF @user IS NULL
BEGIN
    SET @user = @login;
    DECLARE @create nvarchar(max) = N'CREATE USER ' + QUOTENAME(@user) + N' FOR LOGIN ' + QUOTENAME(@login);
    EXEC (@create);
END
IF IS_ROLEMEMBER(N'db_owner', @user) = 0
BEGIN
    DECLARE @grant nvarchar(max) = N'ALTER ROLE [db_owner] ADD MEMBER ' + QUOTENAME(@user);
    EXEC (@grant);
END
