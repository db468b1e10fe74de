/*
 * Reports whether a hub data migration still looks pending. It reads the connection string from
 * the target install's appsettings.json, opens the settings store, reads each known folder setting
 * and runs the planner against a fixed data root. A missing connection string or any thrown
 * exception yields Unknown instead of an error. The connection-string reader and store opener are
 * settable delegates that other code can replace.
 */
using Obdenix.HUB.Setup.Shared.Services;
using System.IO;

namespace Obdenix.HUB.Setup.Services;

/// Detects whether a hub data migration is still pending by reading the hub settings. Read-only.
internal static class HubDataMigrationResume
{
    internal enum Probe { Pending, Complete, Unknown }

    /// True when the planner decides a migration for any of the rows.
    internal static bool AnyRowRequiresMigration(
        IReadOnlyList<(HubDataMigrationPlanner.FolderSpec Spec, bool Exists, string? Value)> rows,
        string oldPath)
    {
        // The data root is fixed to ObdenixHub under the default data root, so a setting already
        // pointing there counts as done.
        string preservedDataRoot = Path.Combine(DefaultPaths.DefaultDataRoot, "ObdenixHub");
        foreach (var (spec, exists, value) in rows)
        {
            // No install path is passed, so no CrashSignatureProbe arises; the loop stops at the
            // first Migrate, and an empty list returns false.
            var decision = HubDataMigrationPlanner.Decide(spec, exists, value, oldPath, null, preservedDataRoot);
            if (decision.Kind == HubDataMigrationPlanner.DecisionKind.Migrate) return true;
        }
        return false;
    }

    internal static Func<string, string?> ReadConnectionString { get; set; } = HubConnectionString.TryRead;

    internal static Func<string, CancellationToken, Task<IHubSettingsStore>> OpenStore { get; set; } = HubSettingsSql.OpenAsync;

    internal static Probe DetectPending(string targetInstallPath, string oldPath)
    {
        try
        {
            string settingsPath = Path.Combine(targetInstallPath, "appsettings.json");
            string? connectionString = ReadConnectionString(settingsPath);
            if (string.IsNullOrWhiteSpace(connectionString)) return Probe.Unknown;
            // Blocks on the async read; any exception, including one from opening or reading the
            // store, becomes Unknown through the catch below.
            return DetectPendingAsync(connectionString, oldPath).GetAwaiter().GetResult();
        }
        catch
        {
            return Probe.Unknown;
        }
    }

    private static async Task<Probe> DetectPendingAsync(string connectionString, string oldPath)
    {
        var rows = new List<(HubDataMigrationPlanner.FolderSpec, bool, string?)>();
        // await using disposes the store once every setting has been read, in the order of
        // Folders.
        await using var store = await OpenStore(connectionString, CancellationToken.None).ConfigureAwait(false);
        foreach (var spec in HubDataMigrationPlanner.Folders)
        {
            var (exists, value) = await store.ReadAsync(spec.SettingName, CancellationToken.None).ConfigureAwait(false);
            rows.Add((spec, exists, value));
        }
        // Complete means no row decided Migrate, so custom, already-moved and install-folder rows
        // all count as finished.
        return AnyRowRequiresMigration(rows, oldPath) ? Probe.Pending : Probe.Complete;
    }
}
