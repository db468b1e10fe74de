-- Creates the SQL Server login the Hub connects with, on master, when it does not exist yet.
-- @login and @password come in as parameters; an existing login and its password stay as they are.
IF SUSER_ID(@login) IS NULL
BEGIN
    DECLARE @sql nvarchar(max) = N'CREATE LOGIN ' + QUOTENAME(@login)
        + N' WITH PASSWORD = N''' + REPLACE(@password, N'''', N'''''') + N'''';
    EXEC (@sql);
END
