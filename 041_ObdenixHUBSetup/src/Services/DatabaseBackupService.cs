using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Obdenix.HUB.Setup.Models;

namespace Obdenix.HUB.Setup.Services
{
    /// <summary>
    /// Backs up an existing Hub database with SQL Server's own native backup before an update
    /// replaces it. The server takes the backup, so the installer does not read the data over
    /// the network or keep it as a DataTable — which matters for database sizes.
    /// </summary>
    internal static class DatabaseBackupService
    {
        private const int ProbeTimeoutSeconds = 5;

        /// <summary>
        /// Backs up <paramref name="databaseName"/> to a .bak file and returns the file it wrote —
        /// on failure, the reason instead of a thrown exception.
        /// </summary>
        /// <remarks>
        /// The backup opens its own connection. The command timeout is disabled because a backup
        /// runs until it is done.
        /// </remarks>
        public static async Task<BackupResult> BackupAsync(
            string server,
            string databaseName,
            string fromVersion = null,
            bool adminUseSqlAuth = false,
            string adminUsername = null,
            string adminPassword = null,
            string backupDirectory = null,
            CancellationToken cancellationToken = default)
        {
            try
            {
                // Connects to master rather than the target database, so the backup does not
                // depend on the database being openable.
                var connectionString = DatabaseService.BuildAdminConnectionString(server, "master", adminUseSqlAuth, adminUsername, adminPassword);
                await using var connection = new SqlConnection(connectionString);
                await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

                var directory = !string.IsNullOrWhiteSpace(backupDirectory)
                    ? backupDirectory.Trim()
                    : await QueryDefaultBackupDirectoryAsync(connection, cancellationToken).ConfigureAwait(false);

                // Empty directory: no destination was configured, so the file goes to the
                // instance default — SQL Server resolves it by itself.
                var fileName = BuildBackupFileName(databaseName, fromVersion, System.DateTime.Now);
                // A bare file name makes SQL Server write the file to its own default backup
                // directory.
                var target = string.IsNullOrWhiteSpace(directory)
                    ? fileName
                    : System.IO.Path.Combine(directory, fileName);

                // The path travels as a parameter so no escaping can be wrong; only the database
                // name is quoted as an identifier.
                var sql = $"BACKUP DATABASE {SqlEscape.QuoteName(databaseName)} " +
                          $"TO DISK = @path WITH INIT, NAME = N'Obdenix Hub pre-update backup', STATS = 10";
                // A command timeout of 0 means no limit; large databases would otherwise be cut
                // off after the default 30 seconds.
                await using var cmd = new SqlCommand(sql, connection) { CommandTimeout = 0 };
                cmd.Parameters.AddWithValue("@path", target);
                LogService.Log($"Backing up database '{databaseName}' to '{target}'...");
                await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                LogService.Log($"Database backup completed: {target}");
                return BackupResult.Ok(target);
            }
            catch (System.OperationCanceledException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                LogService.LogError("Database backup failed.", ex);
                // Any other failure becomes a result, so the caller decides whether a failed
                // backup stops the update.
                return BackupResult.Fail(ex.Message);
            }
        }

        /// <summary>
        /// Reads the backup directory SQL Server would use when none is configured, so the
        /// finish screen can tell the operator where the .bak files go. Returns null when the
        /// server cannot be reached or gives no useful answer.
        /// </summary>
        public static async Task<string> ResolveBackupDirectoryAsync(
            string server,
            bool adminUseSqlAuth = false,
            string adminUsername = null,
            string adminPassword = null,
            CancellationToken cancellationToken = default)
        {
            try
            {
                // The short connect timeout keeps the finish screen from hanging on an unreachable
                // server.
                var connectionString = DatabaseService.BuildAdminConnectionString(server, "master", adminUseSqlAuth, adminUsername, adminPassword,
                                                                      ProbeTimeoutSeconds);
                await using var connection = new SqlConnection(connectionString);
                await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
                return await QueryDefaultBackupDirectoryAsync(connection, cancellationToken).ConfigureAwait(false);
            }
            catch (System.OperationCanceledException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                LogService.LogWarning("Could not determine the default backup directory of '" + server + "': " + ex.Message);
                return null;
            }
        }

        // SERVERPROPERTY('InstanceDefaultBackupPath') is the directory SQL Server uses for a
        // backup file given without a directory, and the natural place to suggest to the
        // operator. It can be null or empty — callers then fall back to the instance default
        // themselves.
        private static async Task<string> QueryDefaultBackupDirectoryAsync(SqlConnection conn, CancellationToken cancellationToken)
        {
            try
            {
                await using var dirCmd = new SqlCommand(
                    "SELECT CAST(SERVERPROPERTY('InstanceDefaultBackupPath') AS nvarchar(4000))",
                    conn);
                // A DBNull or non-string result becomes null through the "as" cast.
                return await dirCmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false) as string;
            }
            catch (System.OperationCanceledException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                LogService.LogWarning("Could not query InstanceDefaultBackupPath (using the instance default): " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// "ObdenixHub_v2.3.3_preupdate_20260523_143042.bak". The source version goes into the
        /// name so several backups of the same database stay distinguishable.
        /// </summary>
        internal static string BuildBackupFileName(string databaseName, string fromVersion, System.DateTime timestamp)
        {
            // An empty version leaves out the "_v" part, e.g.
            // "HubDb_preupdate_20260523_143042.bak".
            var version = string.IsNullOrWhiteSpace(fromVersion) ? string.Empty : "_v" + SafeFileName(fromVersion);
            // The timestamp has second resolution, so two backups within one second get the same
            // name and WITH INIT overwrites the first.
            return $"{SafeFileName(databaseName)}{version}_preupdate_{timestamp:yyyyMMdd_HHmmss}.bak";
        }

        // Keeps only characters a Windows file name accepts anywhere — database names and
        // versions are usually well behaved, but a stray ':' or space would make CreateFile fail.
        private static string SafeFileName(string name)
        {
            // Every character outside letters, digits, '_', '.' and '-' becomes '_', e.g. "My
            // DB:1" gives "My_DB_1".
            var cleaned = System.Text.RegularExpressions.Regex.Replace(name ?? "database", @"[^A-Za-z0-9_.-]", "_");
            return string.IsNullOrEmpty(cleaned) ? "database" : cleaned;
        }
    }
}
