using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Obdenix.HUB.Setup.Shared.Services;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace Obdenix.HUB.Setup.Shared.Tasks
{
    /// <summary>
    /// Wipes a Hub's own <b>data</b> — its Hub-data database plus flow, file, update-package and
    /// web-runtime storage — so the next Hub installation is genuinely fresh.
    ///
    /// Every step needs the connection string read from the action's <c>appsettings.json</c>, so the
    /// task resolves a single <see cref="AppSettingsPath"/>.
    ///
    /// Shared-DB guard: unless this Hub is proven to be the sole owner of the database, the task keeps
    /// the database and the flow / file folders and reports an explanatory line.
    /// <see cref="ForceDropWhenNotSoleOwner"/> overrides the guard.
    /// </summary>
    public class RemoveHubDataTask : ISetupTask
    {
        /// <summary>
        /// Path (plain or <c>${token}</c>) to the install's <c>appsettings.json</c>. The task reads the
        /// Hub's connection string out of <c>ConnectionStrings:ObdenixConnection</c> and the
        /// Settings rows from the database it names.
        /// </summary>
        public string AppSettingsPath { get; set; } = string.Empty;

        /// <summary>
        /// When <c>true</c>, the database and the flow / file folders are removed even when this Hub
        /// cannot be proven to be the sole owner of the database.
        /// </summary>
        public bool ForceDropWhenNotSoleOwner { get; set; }

        /// <summary>
        /// Performs the Hub-data removal described on <see cref="RemoveHubDataTask"/>: reads the connection
        /// string, checks ownership of the database, deletes the flow / file / update-package / web-runtime
        /// artefacts on disk and drops the database.
        /// </summary>
        public async Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
        {
            // A missing file, unreadable JSON or an absent value all yield null here, so every one
            // of those ends the task before anything is touched.
            var settingsPath = context.Resolve(AppSettingsPath);
            var connectionString = ReadConnectionString(settingsPath);
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                progress?.Report(new TaskProgress { Message = "No Hub connection string found — skipping Hub-data removal." });
                return;
            }

            string server;
            string database;
            try
            {
                // The builder throws on a malformed string; that case is reported and the task
                // ends without deleting anything.
                var resolved = new SqlConnectionStringBuilder(connectionString);
                server = resolved.DataSource;
                database = resolved.InitialCatalog;
            }
            catch
            {
                progress?.Report(new TaskProgress { Message = "Hub connection string unparseable — skipping Hub-data removal." });
                return;
            }

            // Relative storage settings are resolved against this folder, so it must come from the
            // same appsettings.json whose connection string names the database.
            var settingsBaseDir = Path.GetDirectoryName(settingsPath) ?? string.Empty;

            // The guard runs before any deletion. When ownership cannot be proven, both the disk
            // cleanup and the database drop are skipped.
            if (!ForceDropWhenNotSoleOwner
                && !HubDatabaseOwnership.IsProvenSoleOwner(connectionString, settingsBaseDir))
            {
                progress?.Report(new TaskProgress { Message = "Database may be shared with another Hub — keeping its database, flows and files." });
                return;
            }

            // All storage paths and ids are read before anything is deleted, because they live in
            // the database that is dropped afterwards. A failure anywhere in this block skips only
            // the file cleanup; the drop below still runs.
            try
            {
                // Integrated security is used instead of the credentials in the connection string.
                await using var conn = new SqlConnection(AdminConnection(server, database));
                await conn.OpenAsync(cancellationToken).ConfigureAwait(false);

                var fileRoot   = ResolveRoot(await ReadSettingAsync(conn, "FileStorageRoot",      cancellationToken).ConfigureAwait(false), settingsBaseDir);
                var flowRoot   = ResolveRoot(await ReadSettingAsync(conn, "HubFlowFolder",        cancellationToken).ConfigureAwait(false), settingsBaseDir);
                var boxUpdateRoot  = ResolveBoxUpdateRoot(await ReadSettingAsync(conn, "BoxUpdatePackageFolder", cancellationToken).ConfigureAwait(false), settingsBaseDir);
                // An unset WebRuntimeFolder falls back to ObdenixHubWebRuntimes next to
                // appsettings.json; unset file and flow roots become null and skip their
                // deletions.
                var webRuntimeRoot = ResolveRoot(await ReadSettingAsync(conn, "WebRuntimeFolder",      cancellationToken).ConfigureAwait(false), settingsBaseDir) ?? Path.Combine(settingsBaseDir, "ObdenixHubWebRuntimes");

                var appIds   = await ReadColumnAsync(conn, "SELECT ApplicationID FROM HubFlowProjects",                                                  cancellationToken).ConfigureAwait(false);
                var uniqueNames = await ReadColumnAsync(conn, "SELECT UniqueNameOnDisk FROM FileManagementBlobHeads WHERE UniqueNameOnDisk IS NOT NULL", cancellationToken).ConfigureAwait(false);
                List<string> instanceIds;
                // A failure reading ObdenixLinkInstances only means no web runtimes are removed.
                // The rest of the cleanup carries on.
                try
                {
                    instanceIds = await ReadColumnAsync(conn, "SELECT InstanceId FROM ObdenixLinkInstances WHERE InstanceId IS NOT NULL", cancellationToken).ConfigureAwait(false);
                }
                catch
                {
                    instanceIds = new List<string>();
                }

                var flows   = DeleteFlows(flowRoot, appIds);
                var files   = DeleteFiles(fileRoot, uniqueNames);
                var updates = DeleteBoxUpdateArtifacts(boxUpdateRoot);
                var webRuntimes = DeleteWebRuntimes(webRuntimeRoot, instanceIds);

                progress?.Report(new TaskProgress { Message = $"Removed {flows} flow(s), {files} file(s), {updates} update artifact(s) and {webRuntimes} web runtime(s)." });
            }
            catch (Exception ex)
            {
                progress?.Report(new TaskProgress { Message = "Hub-data file cleanup skipped: " + ex.Message });
            }

            try
            {
                // The drop runs from master, because a connection held on the target database
                // would block it.
                await using var conn = new SqlConnection(AdminConnection(server, "master"));
                await conn.OpenAsync(cancellationToken).ConfigureAwait(false);
                // With an empty catalog the connection used the login's default database, so
                // nothing is dropped.
                if (!string.IsNullOrWhiteSpace(database))
                {
                    // SINGLE_USER WITH ROLLBACK IMMEDIATE disconnects other sessions so DROP
                    // cannot fail on open connections. The name is bracket-escaped for the DDL and
                    // passed as a parameter for DB_ID. A database that does not exist is a no-op,
                    // yet the message below still reports it as dropped.
                    await ExecAsync(conn, "IF DB_ID(@db) IS NOT NULL BEGIN ALTER DATABASE " + Bracket(database) + " SET SINGLE_USER WITH ROLLBACK IMMEDIATE; DROP DATABASE " + Bracket(database) + "; END", ("@db", database), cancellationToken).ConfigureAwait(false);
                    progress?.Report(new TaskProgress { Message = "Dropped database " + database });
                }
            }
            catch (Exception ex)
            {
                progress?.Report(new TaskProgress { Message = "Database drop skipped: " + ex.Message });
            }
        }

        /// <summary>
        /// Reads <c>ConnectionStrings:ObdenixConnection</c> out of an appsettings.json file.
        /// </summary>
        internal static string? ReadConnectionString(string appSettingsPath)
            => Obdenix.HUB.Setup.Shared.Services.HubConnectionString.TryRead(appSettingsPath);

        /// <summary>
        /// Resolves a value (absolute or relative-to-install) to an absolute root path.
        /// </summary>
        internal static string? ResolveRoot(string? settingValue, string baseDir)
        {
            if (string.IsNullOrWhiteSpace(settingValue)) return null;
            // A relative value is combined with the settings folder. For example, "Files" with
            // base C:\Hub gives C:\Hub\Files.
            return Path.IsPathFullyQualified(settingValue)
                ? settingValue
                : Path.Combine(baseDir ?? string.Empty, settingValue);
        }

        /// <summary>
        /// Resolves the <c>BoxUpdatePackageFolder</c> setting to an absolute folder. An empty value or a
        /// bare <c>\</c> means the <c>Update</c> subfolder next to <c>appsettings.json</c>.
        /// </summary>
        internal static string ResolveBoxUpdateRoot(string? settingValue, string baseDir)
        {
            var trimmed = settingValue?.Trim();
            // A bare backslash counts as unset. Passed on, it would resolve to the drive root.
            if (string.IsNullOrEmpty(trimmed) || trimmed == "\\")
            {
                return Path.Combine(baseDir ?? string.Empty, "Update");
            }

            // trimmed is non-empty here, so ResolveRoot cannot return null.
            return ResolveRoot(trimmed, baseDir)!;
        }

        /// <summary>
        /// Deletes Runtime update-package artifacts from a legacy per-Hub update folder. Custom
        /// BoxUpdatePackageFolder values can be shared, so this intentionally does not remove arbitrary
        /// ZIPs or the whole folder; it only targets Runtime marker/package/extract artifacts.
        /// </summary>
        internal static int DeleteBoxUpdateArtifacts(string? root)
        {
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root)) return 0;

            var removed = 0;
            // Only fixed Runtime artifact names are matched, so unrelated files in a shared folder
            // survive.
            foreach (var pattern in new[] { "ObdenixRuntime*.pbux", "ObdenixRuntime.branch", "ObdenixRuntimeSetup*.exe" })
            {
                foreach (var file in SafeEnumerateFiles(root, pattern))
                {
                    try { File.Delete(file); removed++; } catch { /* best-effort */ }
                }
            }

            try
            {
                var extracted = Path.Combine(root, "Extracted");
                if (Directory.Exists(extracted))
                {
                    Directory.Delete(extracted, recursive: true);
                    removed++;
                }
            }
            catch { /* best-effort */ }

            return removed;
        }

        internal static int DeleteWebRuntimes(string? root, IEnumerable<string>? instanceIds)
        {
            if (string.IsNullOrEmpty(root)) return 0;
            var runtimesRoot = Path.Combine(root, "Runtimes");
            if (!Directory.Exists(runtimesRoot)) return 0;

            var removed = 0;
            foreach (var instanceId in instanceIds ?? Enumerable.Empty<string>())
            {
                if (string.IsNullOrWhiteSpace(instanceId)) continue;
                // Ids from the database must form a single folder name. Separators or other
                // invalid characters could otherwise point the recursive delete outside Runtimes.
                if (instanceId.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) continue;

                try
                {
                    var dir = Path.Combine(runtimesRoot, instanceId);
                    if (!Directory.Exists(dir)) continue;
                    Directory.Delete(dir, recursive: true);
                    removed++;
                }
                catch
                {
                    // Best-effort.
                }
            }
            return removed;
        }

        private static IEnumerable<string> SafeEnumerateFiles(string root, string pattern)
        {
            // The results are materialised so that enumeration errors are caught here and not
            // later while deleting.
            try { return Directory.EnumerateFiles(root, pattern, SearchOption.TopDirectoryOnly).ToList(); }
            catch { return Enumerable.Empty<string>(); }
        }

        /// <summary>Deletes each flow's <c>{guid}</c> folder + <c>.pbfx</c> / <c>.pbmx</c> from the flows folder.</summary>
        internal static int DeleteFlows(string? flowRoot, IEnumerable<string> appIds)
        {
            if (string.IsNullOrEmpty(flowRoot)) return 0;
            var flowsFolder = Path.Combine(flowRoot, "Flows");
            var removed = 0;
            foreach (var appId in appIds)
            {
                if (string.IsNullOrWhiteSpace(appId)) continue;
                try
                {
                    var dir = Path.Combine(flowsFolder, appId);
                    // Each folder and each sidecar file counts separately. One flow with a folder,
                    // a .pbfx and a .pbmx adds 3.
                    if (Directory.Exists(dir)) { Directory.Delete(dir, recursive: true); removed++; }

                    foreach (var ext in new[] { ".pbfx", ".pbmx" })
                    {
                        var f = Path.Combine(flowsFolder, appId + ext);
                        if (File.Exists(f)) { File.Delete(f); removed++; }
                    }
                }
                catch
                {
                    // Best-effort.
                }
            }
            return removed;
        }

        /// <summary>
        /// Deletes the blob file plus its sibling <c>.pbvar</c> for each <c>UniqueNameOnDisk</c> value
        /// from <paramref name="fileRoot"/>. Best-effort: per-file failures are swallowed; only the
        /// deleted blobs are counted.
        /// </summary>
        internal static int DeleteFiles(string? fileRoot, IEnumerable<string> uniqueNames)
        {
            if (string.IsNullOrEmpty(fileRoot)) return 0;

            var removed = 0;
            foreach (var unique in uniqueNames)
            {
                if (string.IsNullOrWhiteSpace(unique)) continue;
                try
                {
                    var blob = Path.Combine(fileRoot, unique);
                    if (File.Exists(blob)) { File.Delete(blob); removed++; }

                    // The sidecar drops only the last extension. For "abc.bin" it is "abc.pbvar",
                    // in the same folder.
                    var sidecar = Path.Combine(fileRoot, Path.GetFileNameWithoutExtension(unique) + ".pbvar");
                    if (File.Exists(sidecar)) File.Delete(sidecar);
                }
                catch
                {
                    // Best-effort.
                }
            }
            return removed;
        }

        /// <summary>
        /// A closing bracket is doubled. For example, a]b becomes [a]]b].
        /// </summary>
        internal static string Bracket(string name) => "[" + name.Replace("]", "]]") + "]";

        private static string AdminConnection(string server, string catalog) =>
            new SqlConnectionStringBuilder { DataSource = server, InitialCatalog = catalog, IntegratedSecurity = true, TrustServerCertificate = true }.ConnectionString;

        private static async Task<string?> ReadSettingAsync(SqlConnection conn, string name, CancellationToken ct)
        {
            await using var cmd = new SqlCommand("SELECT SettingValue FROM Settings WHERE SettingName = @n", conn);
            cmd.Parameters.AddWithValue("@n", name);
            var raw = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
            // A missing row or a NULL value both come back as null, which the callers treat as an
            // unset setting.
            return raw as string;
        }

        private static async Task<List<string>> ReadColumnAsync(SqlConnection conn, string sql, CancellationToken ct)
        {
            var list = new List<string>();
            await using var cmd = new SqlCommand(sql, conn);
            await using var reader = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await reader.ReadAsync(ct).ConfigureAwait(false))
            {
                // NULL rows are skipped. GetString assumes the column is a string type.
                if (!reader.IsDBNull(0)) list.Add(reader.GetString(0));
            }
            return list;
        }

        private static async Task ExecAsync(SqlConnection conn, string sql, (string Param, string Value) p, CancellationToken ct)
        {
            await using var cmd = new SqlCommand(sql, conn);
            cmd.Parameters.AddWithValue(p.Param, p.Value);
            await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }
    }
}
