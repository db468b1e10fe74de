using System;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;
using Obdenix.HUB.Setup.Models;
using Obdenix.HUB.Setup.Services;

namespace Obdenix.HUB.Setup.Tasks
{
    /// <summary>
    /// Queries the SQL Server instance once and promotes run variables that gate the install
    /// flow: <c>DoCreateSchema</c>, <c>DoCreateLogin</c>, <c>DoClearDatabase</c> and
    /// <c>AddUser</c>.
    ///
    /// <para><c>DoCreateSchema</c> is only set when the database is missing, empty, or was
    /// explicitly confirmed to be cleared — an existing Hub database is kept as it is.</para>
    ///
    /// <para><c>DoCreateLogin</c> is only set when the requested SQL login does not exist yet —
    /// an existing login is never recreated and its password is never changed.</para>
    /// </summary>
    public class DetectDatabaseStateTask : ISetupTask
    {
        /// <summary>SQL Server connection string used to query the instance state. Supports <c>{variable}</c>.</summary>
        public string ConnectionString { get; set; } = string.Empty;

        /// <summary>Name of the database to check for existence. Supports <c>{variable}</c>.</summary>
        public string DatabaseName { get; set; } = string.Empty;

        /// <summary>SQL login name to check for existence. Supports <c>{variable}</c>.</summary>
        public string Username { get; set; } = string.Empty;

        /// <summary>User confirmed intent — default for <c>DoCreateSchema</c> when the state cannot be probed.</summary>
        public string CreateDatabaseFlag { get; set; } = "True";
        /// <summary>User confirmed intent — required for <c>DoCreateLogin</c>.</summary>
        public string CreateLoginFlag { get; set; } = "True";

        /// <summary>
        /// Destructive-consent gate for a database that contains objects but is not a Hub
        /// database. <c>True</c> lets the install clear such a database and rebuild it as a
        /// clean Hub database — something the user must explicitly confirm; <c>False</c> (the
        /// default) refuses to proceed.
        /// </summary>
        public string ClearDatabaseFlag { get; set; } = "False";

        public DetectDatabaseStateTask() { }

        public async Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
        {
            string? conn = context.Resolve(this.ConnectionString);
            string? dbName = context.Resolve(this.DatabaseName);
            string? login = context.Resolve(this.Username);
            bool isCreateDatabaseConsent = ParseFlag(context.Resolve(this.CreateDatabaseFlag));
            bool loginRequested = ParseFlag(context.Resolve(this.CreateLoginFlag));
            bool clearConfirmed = ParseFlag(context.Resolve(this.ClearDatabaseFlag));

            // Defaults describe what happens when the current state cannot be probed below.
            bool createSchema = isCreateDatabaseConsent;
            bool createLogin = loginRequested && !string.IsNullOrWhiteSpace(login);
            bool clearDatabase = false;
            bool mapExistingLogin = false;
            string? foreignDatabaseError = null;

            if (!string.IsNullOrWhiteSpace(conn))
            {
                // Switching to master allows the existence probe even when the target database
                // does not exist yet.
                conn = new SqlConnectionStringBuilder(conn) { InitialCatalog = "master" }.ConnectionString;
                try
                {
                    await using var c = new SqlConnection(conn);
                    await c.OpenAsync(cancellationToken).ConfigureAwait(false);

                    bool dbExists = false;
                    bool loginExists = false;
                    await using (var cmd = new SqlCommand(
                        "SELECT CASE WHEN DB_ID(@db) IS NULL THEN 0 ELSE 1 END, " +
                        "CASE WHEN SUSER_ID(@login) IS NULL THEN 0 ELSE 1 END", c))
                    {
                        // A null name is sent as an empty string; DB_ID('') is NULL, so it reads
                        // as "does not exist".
                        cmd.Parameters.AddWithValue("@db", dbName ?? string.Empty);
                        cmd.Parameters.AddWithValue("@login", login ?? string.Empty);
                        await using SqlDataReader reader = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
                        if (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                        {
                            dbExists = reader.GetInt32(0) == 1;
                            loginExists = reader.GetInt32(1) == 1;
                        }
                    }

                    // An existing database only gets the schema when the probe below shows it is
                    // empty or confirmed to be cleared.
                    if (dbExists)
                    {
                        createSchema = false;
                    }

                    // What kind of database is there, if any: empty (reuse it), a
                    // Hub database (upgrade in place) or foreign content.
                    DatabaseContent content = dbExists
                        ? await DatabaseService.ClassifyDatabaseAsync(c, dbName!, cancellationToken).ConfigureAwait(false)
                        : DatabaseContent.Missing;
                    bool dbEmpty = content == DatabaseContent.Empty;
                    bool isHubDatabase = content == DatabaseContent.ObdenixHub;
                    bool isForeignDatabase = content == DatabaseContent.Foreign;

                    if (isForeignDatabase)
                    {
                        if (clearConfirmed)
                        {
                            // Rebuild from scratch, as explicitly confirmed.
                            clearDatabase = true;
                            LogService.LogWarning(
                                $"Database '{dbName}' contains objects that are not a Obdenix Hub schema, and clearing " +
                                $"it was explicitly confirmed — ALL of its user objects and data will be dropped before " +
                                $"the Hub schema is created.");
                        }
                        else
                        {
                            // The error is only stored here and thrown after the probe, so the
                            // catch below cannot turn it into a warning.
                            foreignDatabaseError =
                                $"Database '{dbName}' on this server already contains objects but is not a Obdenix Hub " +
                                $"database (the marker table 'VersionHistory' is missing). Setup will not write the Hub " +
                                $"schema into an existing database that belongs to something else, and will not grant the " +
                                $"Hub login rights on it. Choose an empty or an existing Obdenix Hub database, create " +
                                $"a new one, or confirm that this database may be cleared.";
                        }
                    }

                    // Fresh install: the database doesn't exist yet. Empty or cleared database:
                    // initialize it. A Hub database with data: skip, keep it as it is.
                    createSchema = !dbExists || dbEmpty || clearDatabase;

                    createLogin = loginRequested && !string.IsNullOrWhiteSpace(login) && !loginExists;

                    // Existing database and existing login: map the login to the database if
                    // it is not a user there yet.
                    if (dbExists & loginExists && !createSchema && !string.IsNullOrWhiteSpace(login) && foreignDatabaseError == null)
                    {
                        await using (var mapCmd = new SqlCommand(
                            "SELECT COUNT(*) FROM " + SqlEscape.QuoteName(dbName!) + ".sys.database_principals dp " +
                            "INNER JOIN sys.server_principals sp ON dp.sid = sp.sid WHERE sp.name = @login", c)
                            { CommandTimeout = 30 })
                        {
                            mapCmd.Parameters.AddWithValue("@login", login);
                            object? count = await mapCmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
                            // A count of 0 means no user in the database shares the login's SID,
                            // so one must be added.
                            mapExistingLogin = System.Convert.ToInt32(count) == 0;
                            if (mapExistingLogin)
                            {
                                LogService.Log($"SQL login '{login}' is not a user of database '{dbName}' yet — adding it.");
                            }
                        }
                    }

                    if (!dbExists)
                    {
                        LogService.Log($"Database '{dbName}' does not exist — it will be created.");
                    }
                    else if (dbEmpty)
                    {
                        LogService.Log($"Database '{dbName}' exists but is empty — initializing the Hub schema.");
                    }
                    else if (isHubDatabase)
                    {
                        LogService.Log($"Database '{dbName}' is an existing Obdenix Hub database — skipping schema creation (upgrade).");
                    }

                    if (loginExists & loginRequested)
                    {
                        // Never create the login then, and never change its password.
                        LogService.LogWarning(
                            $"SQL login '{login}' already exists — NOT creating it and NOT changing its password. " +
                            $"The Hub will be configured to use the existing login; make sure the password you " +
                            $"supplied is that login's current password, or the Hub cannot connect.");
                    }
                    else if (loginExists)
                    {
                        LogService.Log($"SQL login '{login}' already exists — using it as-is.");
                    }
                }
                catch (Exception ex)
                {
                    // Non-fatal: assume the defaults above and let the later steps report the
                    // real SQL error themselves if whatever they attempt fails.
                    LogService.LogWarning($"Could not probe database/login state (assuming create-schema={createSchema} from the chosen mode): {ex.Message}");
                }
            }

            if (foreignDatabaseError != null)
            {
                LogService.LogError(foreignDatabaseError, null);
                // Throwing before any variable is set keeps later steps from running against a
                // database of unknown content.
                throw new InvalidOperationException(foreignDatabaseError);
            }

            context.SetVariable("DoCreateSchema", createSchema ? "True" : "False");
            context.SetVariable("DoCreateLogin", createLogin ? "True" : "False");
            context.SetVariable("DoClearDatabase", clearDatabase ? "True" : "False");

            // AddUser is only ever set to True here, never reset, so an earlier True value stays
            // in place.
            if (createSchema | mapExistingLogin | createLogin)
            {
                context.SetVariable("AddUser", "True");
            }

            progress?.Report(new TaskProgress { Message = $"DB state: create schema={createSchema}, create login={createLogin}, clear database={clearDatabase}" });
        }

        /// <summary>
        /// Only "True" (any case) or "1" count as set; empty, null and other values are false.
        /// </summary>
        private static bool ParseFlag(string? value) => string.Equals(value, "True", StringComparison.OrdinalIgnoreCase) || value == "1";
    }
}
