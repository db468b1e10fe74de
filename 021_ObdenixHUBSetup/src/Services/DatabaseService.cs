using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Microsoft.Data.SqlClient;
using Obdenix.HUB.Setup.Models;

namespace Obdenix.HUB.Setup.Services
{
    /// <summary>
    /// Owns the server role checks, the service-account grant and the connection-string construction.
    /// </summary>
    public static class DatabaseService
    {
        public const string SchemaScriptResource = "Obdenix.HUB.Setup.Resources.Database.script.sql";
        public const string CreateUserScriptResource = "Obdenix.HUB.Setup.Resources.Database.script_create_user.sql";
        public const string AddUserScriptResource = "Obdenix.HUB.Setup.Resources.Database.script_add_user.sql";
        public const string ConnectionStringKey = "ConnectionStrings:ObdenixConnection";

        /// <summary>
        /// Placeholder connection string used when a new <c>appsettings.json</c> has to be seeded
        /// before the real values are known.
        /// </summary>
        public const string DummyConnectionString =
            "Server=localhost\\SQLEXPRESS;Initial Catalog=<ObdenixHUB>;Integrated Security=False;User ID=<dummy>;Password='<dummy>';Persist Security Info=True;TrustServerCertificate=True;Max Pool Size=100";

        /// <summary>
        /// Instance-id prefix of the SQL Server instances that count as the same version.
        /// </summary>
        public const string BundledSqlInstanceIdPrefix = "MSSQL15.";

        /// <summary>
        /// The principal the Windows services run as (stock login).
        /// </summary>
        public const string ServiceAccountName = "NT AUTHORITY\\SYSTEM";

        /// <summary>
        /// SQL Server error 4060 - "Cannot open database requested by the login".
        /// </summary>
        public const int CannotOpenDatabaseErrorNumber = 4060;

        /// <summary>
        /// {db} is replaced with the quoted database name before running, so three-part names reach
        /// another database over the master connection. The first column counts top-level user
        /// objects (parent_object_id = 0 leaves out constraints and triggers) plus user-defined
        /// types; the second is 1 only if the VersionHistory marker table exists.
        /// </summary>
        private const string ClassifyDatabaseSql =
            "SELECT (SELECT COUNT(*) FROM {db}.sys.objects WHERE is_ms_shipped = 0 AND parent_object_id = 0)" +
            "     + (SELECT COUNT(*) FROM {db}.sys.types WHERE is_user_defined = 1)," +
            "       (SELECT COUNT(*) FROM {db}.sys.tables WHERE name = 'VersionHistory')";

        /// <summary>
        /// Opens a throwaway <c>SqlConnection</c> to <paramref name="connectionString"/> and closes it
        /// again, so connectivity (and the database it names) is verified before anything is written.
        /// </summary>
        /// <remarks>
        /// Pooling is forced off for this probe connection so it leaves no idle pooled connection behind.
        /// </remarks>
        public static async Task CheckConnectionAsync(string connectionString, CancellationToken cancellationToken = default)
        {
            await using var conn = new SqlConnection(WithoutPooling(connectionString));
            await conn.OpenAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns a connection string equivalent to <paramref name="connectionString"/> but with
        /// <c>Pooling=false</c>. Used for connections that are opened and closed exactly once, so
        /// they never leave an idle pooled physical connection behind.
        /// </summary>
        internal static string WithoutPooling(string connectionString)
            => new SqlConnectionStringBuilder(connectionString)
            {
                Pooling = false
            }.ConnectionString;

        /// <summary>
        /// Reads instance names under <c>HKLM\SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL</c>.
        /// </summary>
        public static IReadOnlyList<string> GetSameVersionSqlInstances()
        {
            try
            {
                // The 64-bit view is forced so a 32-bit process still sees the 64-bit SQL Server
                // registration.
                using var key = RegistryKey.OpenBaseKey(
                        RegistryHive.LocalMachine,
                        RegistryView.Registry64)
                    .OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL");
                if (key is null)
                {
                    return Array.Empty<string>();
                }

                // The value names are instance names and their data are instance ids such as
                // "MSSQL15.SQLEXPRESS"; only instances whose id starts with the prefix are kept.
                // The default value (empty name) is skipped.
                return key.GetValueNames()
                    .Where(n => !string.IsNullOrEmpty(n) &&
                                (key.GetValue(n) as string)?.StartsWith(BundledSqlInstanceIdPrefix,
                                    StringComparison.OrdinalIgnoreCase) == true)
                    .ToArray();
            }
            catch
            {
                // Any registry failure, including access denied, is reported as no instances found
                // rather than aborting Setup.
                return Array.Empty<string>();
            }
        }

        /// <summary>
        /// Does a database with this exact name exist on the server?
        /// </summary>
        /// <remarks>
        /// <paramref name="databaseName"/> is bound as a value parameter, not interpolated into the
        /// SQL text, to prevent SQL injection.
        /// </remarks>
        public static async Task<bool> DatabaseExistsAsync(
            string server,
            string databaseName,
            bool adminUseSqlAuth = false,
            string? adminUsername = null,
            string? adminPassword = null,
            int connectTimeoutSeconds = 0,
            CancellationToken cancellationToken = default)
        {
            await using var conn = new SqlConnection(
                BuildAdminConnectionString(
                    server,
                    "master",
                    adminUseSqlAuth,
                    adminUsername,
                    adminPassword,
                    connectTimeoutSeconds));
            await conn.OpenAsync(cancellationToken).ConfigureAwait(false);

            await using var cmd = new SqlCommand(
                "SELECT CASE WHEN DB_ID(@name) IS NULL THEN 0 ELSE 1 END", conn);
            // A null name is sent as an empty string; DB_ID of an empty name returns NULL, so the
            // result is false and no exception is raised.
            cmd.Parameters.AddWithValue("@name", databaseName ?? string.Empty);
            var result = await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
            // The CASE always yields 0 or 1, so the scalar is never DBNull.
            return Convert.ToInt32(result) == 1;
        }

        /// <summary>
        /// Does the server login exist?
        /// </summary>
        public static async Task<bool> LoginExistsAsync(
            string server,
            string loginName,
            bool adminUseSqlAuth = false,
            string? adminUsername = null,
            string? adminPassword = null,
            CancellationToken cancellationToken = default)
        {
            // No connect timeout is passed here, so the builder's default applies.
            await using var conn = new SqlConnection(
                BuildAdminConnectionString(server, "master", adminUseSqlAuth, adminUsername, adminPassword));
            await conn.OpenAsync(cancellationToken).ConfigureAwait(false);

            await using var cmd = new SqlCommand(
                "SELECT CASE WHEN SUSER_ID(@name) IS NULL THEN 0 ELSE 1 END", conn);
            // Same null handling as the database check: a null login name gives false.
            cmd.Parameters.AddWithValue("@name", loginName ?? string.Empty);
            var result = await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
            return Convert.ToInt32(result) == 1;
        }

        /// <summary>
        /// Result of <see cref="CheckServiceAccountAccessAsync"/>.
        /// </summary>
        public enum ServiceAccountAccess
        {
            /// <summary><c>NT AUTHORITY\SYSTEM</c> has a login and a user in the checked database.</summary>
            Ok,
            /// <summary><c>NT AUTHORITY\SYSTEM</c> has no login on the server.</summary>
            NoLogin,
            /// <summary><c>NT AUTHORITY\SYSTEM</c> has a login but no user in the checked database.</summary>
            NoDatabaseUser
        }

        /// <summary>
        /// Opens a connection with <paramref name="connectionString"/> and checks the service account's
        /// login, its sysadmin membership and its user in the database the connection string names.
        /// </summary>
        public static async Task<ServiceAccountAccess> CheckServiceAccountAccessAsync(
            string connectionString, CancellationToken cancellationToken = default)
        {
            var builder = new SqlConnectionStringBuilder(connectionString);

            // Opened with the given string unchanged, so pooling stays as the caller set it,
            // unlike the admin probes.
            await using var conn = new SqlConnection(connectionString);
            await conn.OpenAsync(cancellationToken).ConfigureAwait(false);

            await using var loginCmd = new SqlCommand(
                "SELECT CASE WHEN SUSER_ID(@name) IS NULL THEN 0 ELSE 1 END", conn);
            loginCmd.Parameters.AddWithValue("@name", ServiceAccountName);
            // Without a login there can be no database user, so the remaining checks are skipped.
            if (Convert.ToInt32(await loginCmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false)) == 0)
            {
                return ServiceAccountAccess.NoLogin;
            }

            await using var ownerCmd = new SqlCommand(
                "SELECT ISNULL(IS_SRVROLEMEMBER('sysadmin', @name), 0)", conn);
            ownerCmd.Parameters.AddWithValue("@name", ServiceAccountName);
            // ISNULL turns the NULL that IS_SRVROLEMEMBER returns for an unknown name into 0, so
            // the check reads as not a member.
            if (Convert.ToInt32(await ownerCmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false)) == 1)
            {
                return ServiceAccountAccess.Ok;
            }

            // Only reached when the account is not sysadmin; a sysadmin needs no database user.
            // The database name comes from the connection string's Initial Catalog and is quoted
            // because it is part of the SQL text, not a parameter. An empty catalog would give an
            // empty quoted name.
            await using var mapCmd = new SqlCommand(
                "SELECT COUNT(*) FROM " + SqlEscape.QuoteName(builder.InitialCatalog) +
                ".sys.database_principals dp INNER JOIN sys.server_principals sp ON dp.sid = sp.sid " +
                "WHERE sp.name = @name", conn);
            mapCmd.Parameters.AddWithValue("@name", ServiceAccountName);
            return Convert.ToInt32(await mapCmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false)) == 0
                ? ServiceAccountAccess.NoDatabaseUser
                : ServiceAccountAccess.Ok;
        }

        /// <summary>
        /// Idempotently places <c>NT AUTHORITY\SYSTEM</c> into the checked database as a login, a
        /// database user and a <c>db_owner</c> member.
        /// </summary>
        public static async Task GrantServiceAccountAccessAsync(string connectionString, CancellationToken cancellationToken = default)
        {
            var quoted = SqlEscape.QuoteName(ServiceAccountName);

            await using var conn = new SqlConnection(connectionString);
            await conn.OpenAsync(cancellationToken).ConfigureAwait(false);

            // ServiceAccountName is a constant written straight into the SQL text, which is only
            // sound because it holds no single quote. Each step checks before it creates, so
            // running the grant again leaves the state as it is.
            await using var loginCmd = new SqlCommand(
                $"IF SUSER_ID(N'{ServiceAccountName}') IS NULL CREATE LOGIN {quoted} FROM WINDOWS;", conn);
            await loginCmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);

            // The user is created in the connection's current database, which is the Initial
            // Catalog of the given connection string, not master.
            await using var userCmd = new SqlCommand(
                $"IF NOT EXISTS (SELECT 1 FROM sys.database_principals WHERE name = N'{ServiceAccountName}') " +
                $"CREATE USER {quoted} FOR LOGIN {quoted};", conn);
            await userCmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);

            // IS_ROLEMEMBER returns NULL for an unknown principal, and NULL = 0 is not true, so
            // the ALTER only runs once the user from the previous step exists. This is why the
            // login, user and role steps keep this order.
            await using var roleCmd = new SqlCommand(
                $"IF IS_ROLEMEMBER('db_owner', N'{ServiceAccountName}') = 0 ALTER ROLE db_owner ADD MEMBER {quoted};", conn);
            await roleCmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// <see langword="true"/> when the exception reports SQL error 4060 - "Cannot open database
        /// requested by the login" - i.e. the login authenticated but the database is missing or
        /// unreachable for it.
        /// </summary>
        public static bool IsCannotOpenDatabase(SqlException? ex)
            => ex?.Errors.Cast<SqlError>().Any(e => e.Number == CannotOpenDatabaseErrorNumber) == true;

        /// <summary>
        /// Classifies an existing database as <see cref="DatabaseContent.Empty"/> (no user objects),
        /// <see cref="DatabaseContent.ObdenixHub"/> (carries the setup marker table
        /// <c>VersionHistory</c>) or <see cref="DatabaseContent.Foreign"/> (non-empty but without it).
        /// </summary>
        public static async Task<DatabaseContent> ClassifyDatabaseAsync(
            SqlConnection masterConnection,
            string databaseName,
            CancellationToken cancellationToken = default)
        {
            await using var cmd = new SqlCommand(
                ClassifyDatabaseSql.Replace("{db}", SqlEscape.QuoteName(databaseName)), masterConnection)
            {
                // The query touches the catalog views of another database and can be slow on a
                // large one; 30 seconds bounds it independently of the connection's own timeout.
                CommandTimeout = 30
            };
            await using var reader = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            // No row is treated as empty so the caller never reads past the end of the reader.
            if (!await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
            {
                return DatabaseContent.Empty;
            }

            // Empty is decided on object count alone; a VersionHistory table in an otherwise empty
            // database cannot happen because that table is itself counted.
            var objectCount = reader.GetInt32(0);
            if (objectCount == 0)
            {
                return DatabaseContent.Empty;
            }

            return reader.GetInt32(1) > 0 ? DatabaseContent.ObdenixHub : DatabaseContent.Foreign;
        }

        /// <summary>
        /// Convenience overload that opens its own master connection; returns
        /// <see cref="DatabaseContent.Missing"/> when the database does not exist.
        /// </summary>
        public static async Task<DatabaseContent> ClassifyDatabaseAsync(
            string server,
            string databaseName,
            bool adminUseSqlAuth = false,
            string? adminUsername = null,
            string? adminPassword = null,
            int connectTimeoutSeconds = 0,
            CancellationToken cancellationToken = default)
        {
            await using var conn = new SqlConnection(
                BuildAdminConnectionString(server, "master", adminUseSqlAuth, adminUsername, adminPassword, connectTimeoutSeconds));
            await conn.OpenAsync(cancellationToken).ConfigureAwait(false);

            // The existence check runs first because the three-part names in the classification
            // query fail on a database that does not exist, and a missing database must be
            // reported as Missing rather than thrown.
            await using (var cmd = new SqlCommand(
                "SELECT CASE WHEN DB_ID(@name) IS NULL THEN 0 ELSE 1 END", conn))
            {
                cmd.Parameters.AddWithValue("@name", databaseName ?? string.Empty);
                if (Convert.ToInt32(await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false)) == 0)
                {
                    return DatabaseContent.Missing;
                }
            }

            // Reuses the open master connection, so classification runs with the same admin
            // credentials.
            return await ClassifyDatabaseAsync(conn, databaseName, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Is the Setup administrator a sysadmin or a <c>db_owner</c> member of the database?
        /// Returns <see langword="false"/> if not or if the check fails.
        /// </summary>
        public static async Task<bool> CanAdminMapLoginAsync(
            string server,
            string database,
            bool adminUseSqlAuth,
            string adminUsername,
            string adminPassword,
            int connectTimeoutSeconds = 0,
            CancellationToken cancellationToken = default)
        {
            var result = await TryCanAdminMapLoginAsync(
                    server,
                    database,
                    adminUseSqlAuth,
                    adminUsername,
                    adminPassword,
                    connectTimeoutSeconds,
                    cancellationToken)
                .ConfigureAwait(false);
            return result.Ok;
        }

        /// <summary>
        /// Non-throwing probe.
        /// </summary>
        public static async Task<(bool Ok, string? Error)> TryCanAdminMapLoginAsync(
            string server,
            string database,
            bool adminUseSqlAuth,
            string adminUsername,
            string adminPassword,
            int connectTimeoutSeconds = 0,
            CancellationToken cancellationToken = default)
        {
            try
            {
                await using var conn = new SqlConnection(
                    BuildAdminConnectionString(server, database, adminUseSqlAuth, adminUsername, adminPassword, connectTimeoutSeconds));
                await conn.OpenAsync(cancellationToken).ConfigureAwait(false);

                // With no name argument both functions check the connected login itself, in the
                // database this connection opened.
                await using var cmd = new SqlCommand(
                    "SELECT CASE WHEN IS_SRVROLEMEMBER('sysadmin') = 1 OR IS_ROLEMEMBER('db_owner') = 1 " +
                    "THEN 1 ELSE 0 END", conn);
                var result = await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
                var ok = Convert.ToInt32(result) == 1;
                return ok
                    ? (true, null)
                    : (false, $"it is neither a sysadmin nor a member of db_owner in '{database}'");
            }
            catch (SqlException ex) when (DatabaseService.IsCannotOpenDatabase(ex))
            {
                // The login authenticated, but the target database could not be opened.
                return (false, $"it cannot open the database '{database}'");
            }
            catch (Exception ex)
            {
                // Every other failure, including a failed login, is returned as text instead of
                // thrown, as the probe promises.
                return (false, ex.Message);
            }
        }

        /// <summary>
        /// Can the Setup administrator create server logins at all? Checks
        /// <c>IS_SRVROLEMEMBER('sysadmin')</c> / <c>'securityadmin'</c> /
        /// <c>HAS_PERMS_BY_NAME(NULL, NULL, 'ALTER ANY LOGIN')</c>.
        /// </summary>
        public static async Task<(bool Can, string? Error)> TryCanAdminCreateLoginAsync(
            string server,
            bool adminUseSqlAuth,
            string adminUsername,
            string adminPassword,
            int connectTimeoutSeconds = 0,
            CancellationToken cancellationToken = default)
        {
            // Unlike the map-login probe this one lets connection and query exceptions propagate
            // to the caller.
            await using var conn = new SqlConnection(
                BuildAdminConnectionString(server, "master", adminUseSqlAuth, adminUsername, adminPassword, connectTimeoutSeconds));
            await conn.OpenAsync(cancellationToken).ConfigureAwait(false);

            // Any one of the three is enough to create logins; HAS_PERMS_BY_NAME covers a login
            // granted ALTER ANY LOGIN directly without either role.
            await using var cmd = new SqlCommand(
                "SELECT CASE WHEN IS_SRVROLEMEMBER('sysadmin') = 1 " +
                "         OR IS_SRVROLEMEMBER('securityadmin') = 1 " +
                "         OR HAS_PERMS_BY_NAME(NULL, NULL, 'ALTER ANY LOGIN') = 1 THEN 1 ELSE 0 END", conn);
            var result = await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
            return Convert.ToInt32(result) == 1
                ? ((bool Can, string? Error))(true, null)
                : ((bool Can, string? Error))(false,
                    "it is neither a sysadmin nor a securityadmin and does not hold ALTER ANY LOGIN");
        }

        /// <summary>
        /// Builds the Hub's runtime connection string (SQL Auth login). <paramref name="connectTimeoutSeconds"/>
        /// is omitted from the string when <c>0</c>.
        /// </summary>
        public static string BuildHubConnectionString(
            string server,
            string database,
            string username,
            string password,
            int connectTimeoutSeconds = 0)
        {
            // Pooling is left at its default because this string is used by the running Hub, not
            // by the one-shot setup probes.
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = server,
                InitialCatalog = database,
                IntegratedSecurity = false,
                UserID = username,
                Password = password,
                PersistSecurityInfo = true,
                TrustServerCertificate = true,
                MaxPoolSize = 100
            };
            // A zero or negative value leaves the builder's default timeout in place and out of
            // the string.
            if (connectTimeoutSeconds > 0)
            {
                builder.ConnectTimeout = connectTimeoutSeconds;
            }
            return builder.ConnectionString;
        }

        public static string BuildAdminConnectionString(string server, string database)
            => BuildAdminConnectionString(server, database, false, null, null);

        /// <summary>
        /// Builds the <b>Setup administrator's</b> connection string (typically <c>master</c>), either
        /// SQL Auth (explicit login) or Windows Integrated auth when <paramref name="useSqlAuth"/> is
        /// <c>false</c>.
        /// </summary>
        public static string BuildAdminConnectionString(
            string server,
            string database,
            bool useSqlAuth,
            string? adminUsername,
            string? adminPassword,
            int connectTimeoutSeconds = 0)
        {
            // Pooling is forced off for the admin/probe connections: they are opened, used briefly and
            // closed within a single operation.
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = server,
                InitialCatalog = string.IsNullOrWhiteSpace(database) ? "master" : database,
                Pooling = false,
                TrustServerCertificate = true
            };
            // Same rule as the Hub string: only a positive value overrides the default timeout.
            if (connectTimeoutSeconds > 0)
            {
                builder.ConnectTimeout = connectTimeoutSeconds;
            }
            if (useSqlAuth)
            {
                builder.IntegratedSecurity = false;
                // Null credentials become empty strings so the builder never receives null; the
                // login then fails at the server rather than here.
                builder.UserID = adminUsername ?? string.Empty;
                builder.Password = adminPassword ?? string.Empty;
            }
            else
            {
                builder.IntegratedSecurity = true;
            }
            return builder.ConnectionString;
        }

        /// <summary>
        /// Parses an <c>appsettings.json</c> the way the .NET configuration stack reads it: with
        /// <c>//</c> and <c>/* */</c> comments as well as trailing commas. <see cref="JsonNode.Parse(string)"/>
        /// accepts none of those, so a file carrying any of them would otherwise look unreadable.
        /// </summary>
        private static JsonNode ParseTolerantJson(string text)
            => JsonNode.Parse(text, nodeOptions: null, new JsonDocumentOptions
            {
                CommentHandling = JsonCommentHandling.Skip,
                AllowTrailingCommas = true
            })!;

        /// <summary>
        /// Reads <c>ConnectionStrings:ObdenixConnection</c> from an <c>appsettings.json</c>.
        /// </summary>
        /// <returns>The connection string, or <see langword="null"/> when the file is absent or unreadable.</returns>
        public static string? TryReadConnectionString(string? appSettingsPath)
        {
            try
            {
                // A missing path or file is a normal first-install case and is not logged; only
                // parse and read failures reach the warning.
                if (string.IsNullOrEmpty(appSettingsPath) || !File.Exists(appSettingsPath))
                {
                    return null;
                }

                var text = File.ReadAllText(appSettingsPath);
                if (string.IsNullOrWhiteSpace(text))
                {
                    return null;
                }

                var node = ParseTolerantJson(text);
                // The key is split at its fixed "ConnectionStrings:" prefix, so with the constant
                // as written the lookup is ConnectionStrings -> ObdenixConnection. A value that
                // is not a string throws and is caught below as unreadable.
                var value = node?["ConnectionStrings"]?[ConnectionStringKey.Substring("ConnectionStrings:".Length)]?.GetValue<string>();
                // A blank connection string counts as absent, the same as a missing key.
                return string.IsNullOrWhiteSpace(value) ? null : value;
            }
            catch (Exception ex)
            {
                LogService.LogWarning($"Could not read connection string from '{appSettingsPath}': {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Parses the DB <c>server</c> and <c>database</c> out of an existing connection string.
        /// </summary>
        public static bool TryReadDatabaseTarget(string? appSettingsPath, out string server, out string database)
        {
            // Both outputs are set before any return so callers can rely on them being assigned;
            // they hold null whenever false is returned.
            server = null!;
            database = null!;

            var connectionString = TryReadConnectionString(appSettingsPath);
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                return false;
            }

            try
            {
                // The builder throws on malformed keywords, which is caught and logged rather than
                // propagated.
                var builder = new SqlConnectionStringBuilder(connectionString);
                // A connection string without a database gives nothing to target, so it is
                // rejected even though the server is known.
                if (string.IsNullOrWhiteSpace(builder.InitialCatalog))
                {
                    return false;
                }

                server = builder.DataSource;
                database = builder.InitialCatalog;
                return true;
            }
            catch (Exception ex)
            {
                LogService.LogWarning($"Could not parse the connection string in '{appSettingsPath}': {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Reads <c>SiteSettings:IsPrincipalContextTypeMachine</c> - the Hub's <c>UserAuthMode</c>
        /// (<c>true</c> = Local-machine accounts, <c>false</c> = Company-domain accounts) - from an
        /// <c>appsettings.json</c>.
        /// </summary>
        /// <returns><see langword="null"/> when the file is absent, unreadable, or the key is missing.</returns>
        public static bool? TryReadPrincipalContextMachine(string? appSettingsPath)
        {
            try
            {
                if (string.IsNullOrEmpty(appSettingsPath) || !File.Exists(appSettingsPath))
                {
                    return null;
                }

                var text = File.ReadAllText(appSettingsPath);
                if (string.IsNullOrWhiteSpace(text))
                {
                    return null;
                }

                var node = ParseTolerantJson(text);
                var value = node?["SiteSettings"]?["IsPrincipalContextTypeMachine"];
                if (value is null)
                {
                    return null;
                }

                try
                {
                    // GetValue<bool> throws on a JSON string, so "true" or "False" are retried
                    // with bool.TryParse, which ignores case; any other text yields null.
                    return value.GetValue<bool>();
                }
                catch
                {
                    // Hand-edited / bootstrap templates sometimes store the flag as a string.
                    return bool.TryParse(value.ToString(), out var b) ? b : null;
                }
            }
            catch (Exception ex)
            {
                LogService.LogWarning($"Could not read user-auth mode from '{appSettingsPath}': {ex.Message}");
                return null;
            }
        }
    }
}
