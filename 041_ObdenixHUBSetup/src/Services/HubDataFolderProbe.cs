/*
 * Decides whether an operator's chosen install folder still holds Hub data that a repair would
 * have to move. It reads the connection string from the folder's appsettings.json, opens the Hub
 * settings store with a connect timeout capped at five seconds, and asks HubDataMigrationPlanner
 * for a decision on each folder setting. The first Migrate decision whose source, or legacy
 * source, has entries gives HoldsDataToMove; otherwise the result is NothingToMove. A blank path,
 * no connection string or any failure gives Unknown instead of an exception. The reader, store
 * opener, content check and legacy directory are settable statics shared by every call.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.HUB.Setup.Shared.Services;

namespace Obdenix.HUB.Setup.Services
{
    /// <summary>
    /// Whether the folder an operator picks as the install target could hold data a repair
    /// has to move.
    /// </summary>
    internal static class HubDataFolderProbe
    {
        internal enum Verdict
        {
            /// <summary>
            /// Covers every case where no answer was reached: blank path, no connection string, or
            /// a failed read, open or query.
            /// </summary>
            Unknown,
            HoldsDataToMove,
            NothingToMove,
        }

        /// <summary>
        /// Static and settable, so replacing it affects every later InspectAsync call in the
        /// process.
        /// </summary>
        internal static System.Func<string, string> ReadConnectionString { get; set; } = HubConnectionString.TryRead;

        internal static System.Func<string, System.Threading.CancellationToken, System.Threading.Tasks.Task<IHubSettingsStore>>
            OpenStore { get; set; } = HubSettingsSql.OpenAsync;

        internal static System.Func<string, bool> FolderHasContent { get; set; } = HasContent;

        /// <summary>
        /// Becomes the connect timeout, in whole seconds, in WithProbeTimeout.
        /// </summary>
        internal static readonly System.TimeSpan Timeout = System.TimeSpan.FromSeconds(5);

        internal static string LegacyWorkingDirectory { get; set; } = HubDataMigrationPlanner.DefaultLegacyWorkingDirectory;

        internal static async Task<Verdict> InspectAsync(string installPath, string dataTarget, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(installPath))
                return Verdict.Unknown;

            string connection;
            try
            {
                // A reader that throws is treated like an empty connection string.
                connection = ReadConnectionString(Path.Combine(installPath, "appsettings.json"));
            }
            catch
            {
                return Verdict.Unknown;
            }

            if (string.IsNullOrWhiteSpace(connection))
                return Verdict.Unknown;

            try
            {
                // await using disposes the store on every exit, including the early returns inside
                // the loop.
                await using var store = await OpenStore(WithProbeTimeout(connection), cancellationToken).ConfigureAwait(false);

                foreach (var spec in HubDataMigrationPlanner.Folders)
                {
                    var (stored, value) = await store.ReadAsync(spec.SettingName, cancellationToken).ConfigureAwait(false);

                    var decision = HubDataMigrationPlanner.Decide(
                        spec,
                        stored,
                        value,
                        installPath,
                        installPath,
                        dataTarget,
                        LegacyWorkingDirectory);

                    if (decision.Kind == HubDataMigrationPlanner.DecisionKind.Migrate
                        && FolderHasContent(decision.Source))
                    {
                        LogService.Log($"Data-folder probe: {spec.SettingName} resolves to \"{decision.Source}\", inside the install folder.");
                        return Verdict.HoldsDataToMove;
                    }

                    // Reached when the resolved source is not a non-empty folder; a non-empty
                    // legacy location then also counts as data to move.
                    if (decision.Kind == HubDataMigrationPlanner.DecisionKind.Migrate
                        && decision.LegacySource != null
                        && FolderHasContent(decision.LegacySource))
                    {
                        LogService.Log($"Data-folder probe: {spec.SettingName} \"{value}\" — a pre-repair Hub stored it at \"{decision.LegacySource}\".");
                        return Verdict.HoldsDataToMove;
                    }
                }

                // Every spec was either not Migrate or pointed only at empty or missing folders.
                LogService.Log($"Data-folder probe: nothing under \"{installPath}\" would move.");
                return Verdict.NothingToMove;
            }
            catch (System.Exception ex)
            {
                // The catch takes every exception, cancellation included, and turns it into
                // Unknown.
                LogService.Log($"Data-folder probe could not read the database of \"{installPath}\": {ex.Message}");
                return Verdict.Unknown;
            }
        }

        // Bounds the connect timeout of the probe's connection so an unreachable server fails
        // within a few seconds instead of the driver's default.
        internal static string WithProbeTimeout(string connectionString)
        {
            try
            {
                var builder = new Microsoft.Data.SqlClient.SqlConnectionStringBuilder(connectionString);

                // Without a data source there is no connect to bound.
                if (string.IsNullOrEmpty(builder.DataSource))
                    return connectionString;

                // Example: a timeout of 30 or 0 becomes 5; a timeout of 3 stays 3, since only
                // larger or non-positive values are replaced.
                var bounded = (int)Timeout.TotalSeconds;
                if (builder.ConnectTimeout <= 0 || builder.ConnectTimeout > bounded)
                    builder.ConnectTimeout = bounded;

                return builder.ConnectionString;
            }
            catch
            {
                // An unparsable string is returned unchanged, leaving OpenStore to fail on it.
                return connectionString;
            }
        }

        private static bool HasContent(string path)
        {
            try
            {
                return !string.IsNullOrWhiteSpace(path)
                    && Directory.Exists(path)
                    && Directory.EnumerateFileSystemEntries(path).Any();
            }
            catch
            {
                // An access error counts as no content, the same as a missing or empty folder.
                return false;
            }
        }
    }
}
