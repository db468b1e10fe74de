using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;
using Obdenix.HUB.Setup.Services;

namespace Obdenix.HUB.Setup.Tasks
{
    /// <summary>
    /// Moves aside database files in SQL Server's default data directory whose name matches
    /// the Hub database name but which SQL Server does NOT have registered as a database —
    /// leftovers that would otherwise block creating the database under that name.
    ///
    /// A file is only touched when: its directory is SQL Server's own
    /// <c>InstanceDefaultDataPath</c>, its name matches <c>&lt;DatabaseName&gt;.mdf</c> or
    /// <c>&lt;DatabaseName&gt;_log.ldf</c> exactly, and SQL Server does not have that database
    /// registered under this name.
    /// </summary>
    public class DeleteOrphanedDbFilesTask : ISetupTask
    {
        /// <summary>SQL Server connection string used to detect which database files are orphaned. Supports <c>{variable}</c>.</summary>
        public string ConnectionString { get; set; } = string.Empty;

        /// <summary>Name of the Hub database whose orphaned files should be moved aside. Supports <c>{variable}</c>.</summary>
        public string DatabaseName { get; set; } = string.Empty;

        public DeleteOrphanedDbFilesTask() { }

        public DeleteOrphanedDbFilesTask(string connectionString, string databaseName)
        {
            this.ConnectionString = connectionString;
            this.DatabaseName = databaseName;
        }

        public async Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
        {
            string? connectionString = context.Resolve(this.ConnectionString);
            string dbName = context.Resolve(this.DatabaseName)!;
            if (string.IsNullOrWhiteSpace(connectionString) || string.IsNullOrWhiteSpace(dbName))
            {
                return;
            }

            // Force master so the existence check works even when the connection string
            // already points at the database itself.
            connectionString = new SqlConnectionStringBuilder(connectionString) { InitialCatalog = "master" }.ConnectionString;

            string? dataPath;
            bool isRegistered;
            try
            {
                await using var conn = new SqlConnection(connectionString);
                await conn.OpenAsync(cancellationToken).ConfigureAwait(false);

                // A single round trip: instance default data directory + whether the database
                // is actually registered. A registered database is never touched regardless
                // of where its files live.
                await using var cmd = new SqlCommand(
                    "SELECT CAST(SERVERPROPERTY('InstanceDefaultDataPath') AS nvarchar(512)), " +
                    "CASE WHEN DB_ID(@name) IS NULL THEN 0 ELSE 1 END", conn);
                // The name is passed as a parameter, not spliced into the SQL, so quotes in the
                // database name cannot change the query.
                cmd.Parameters.AddWithValue("@name", dbName);

                await using SqlDataReader reader = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
                if (!await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                {
                    // No row returned means nothing is known, so no file is moved.
                    return;
                }
                dataPath = reader.IsDBNull(0) ? null : reader.GetString(0);
                isRegistered = reader.GetInt32(1) == 1;
            }
            catch (Exception ex)
            {
                // Best effort — never fail the install just because this check itself errored;
                // log and move on.
                LogService.LogWarning($"Orphaned-db-file check skipped (could not query server): {ex.Message}");
                return;
            }

            // No file is moved if the name is registered or the server reports no default data
            // directory.
            if (isRegistered || string.IsNullOrEmpty(dataPath))
            {
                return;
            }

            // A timestamp suffix keeps repeated runs from colliding, e.g.
            // "Hub.mdf.orphaned-20240101-120000".
            string suffix = ".orphaned-" + DateTime.Now.ToString("yyyyMMdd-HHmmss");

            // Only these two exact names are tried, so files placed under other names are never
            // moved.
            foreach (string fileName in new[] { dbName + ".mdf", dbName + "_log.ldf" })
            {
                string filePath = Path.Combine(dataPath, fileName);
                try
                {
                    // Rename the file aside instead of deleting it, so nothing is lost permanently.
                    if (File.Exists(filePath))
                    {
                        File.Move(filePath, filePath + suffix);
                        progress?.Report(new TaskProgress { Message = $"Moved orphaned database file aside: {filePath}{suffix}" });
                        LogService.Log($"Moved orphaned database file aside: {filePath} -> {filePath}{suffix}");
                    }
                }
                catch (Exception ex)
                {
                    // Non-fatal — e.g. the file is still locked; this step is never worth
                    // blocking an install over.
                    LogService.LogWarning($"Could not move orphaned database file '{filePath}' aside: {ex.Message}");
                }
            }
        }
    }
}
