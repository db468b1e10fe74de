using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.HUB.Setup.Services;
using Obdenix.HUB.Setup.Shared.Services;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace Obdenix.HUB.Setup.Tasks;

/// <summary>
/// Moves the Hub's data folders from the old installation folder to the data
/// folder passed to setup. The matching <c>Settings</c> rows are updated only
/// after the moves succeeded.
/// </summary>
public class MigrateHubDataTask : ISetupTask
{
    /// <summary>
    /// Relative to the legacy source; these are copied into the target in addition to the
    /// owned-entry move, and existing files there are not overwritten.
    /// </summary>
    private static readonly string[] FlowCertificateFolders =
    [
        "Certificates",
        Path.Combine("Flows", "Certificates"),
    ];

    // ---- test seams --------------------------------------------------------

    internal delegate int MoveDelegate(string source, string target,
        Action<int, int> onProgress, out int conflictCount, CancellationToken ct);

    /// <summary>
    /// Unlike MoveDelegate, takes an explicit list of relative entries so only this Hub's items
    /// leave a shared legacy folder.
    /// </summary>
    internal delegate int MoveEntriesDelegate(string source, string target,
        IEnumerable<string> relativeEntries, out int conflictCount, CancellationToken ct);

    // ---- inputs supplied by the recipe ------------------------------------

    /// <summary>The new installation's <c>appsettings.json</c> (resolved path).</summary>
    public string AppSettingsPath { get; set; } = string.Empty;

    /// <summary>The previous installation's folder (resolved path).</summary>
    public string OldPath { get; set; } = string.Empty;

    /// <summary>The new installation folder (resolved path).</summary>
    public string InstallPath { get; set; } = string.Empty;

    /// <summary>The chosen data folder — the target of the move (resolved path).</summary>
    public string DataPath { get; set; } = string.Empty;

    /// <summary>
    /// Name of the installation-context variable marking the migration as
    /// completed.
    /// </summary>
    public string CompletedFlagVariable { get; set; } = "HubDataMigrationComplete";

    /// <summary>Name of the context variable receiving the conflict count.</summary>
    public string ConflictCountVariable { get; set; } = "HubDataMigrationConflicts";

    /// <summary>
    /// How long to keep retrying a folder that is still locked.
    /// </summary>
    public int LockRetryBudgetMs { get; set; } = 240_000;

    /// <summary>Pause between retries of a locked folder.</summary>
    public int LockRetryDelayMs { get; set; } = 5_000;

    /// <summary>Connection string resolver seam.</summary>
    internal Func<string, string?> ReadConnectionString { get; set; } = HubConnectionString.TryRead;

    /// <summary>Store factory seam.</summary>
    internal Func<string, CancellationToken, Task<IHubSettingsStore>> OpenStore { get; set; } = HubSettingsSql.OpenAsync;

    /// <summary>Path-root seam.</summary>
    internal Func<string, string?> GetPathRoot { get; set; } = p => Path.GetPathRoot(p);

    /// <summary>
    /// The folder move used for the data folders. Returns how many entries
    /// moved and how many collided with existing content.
    /// </summary>
    internal MoveDelegate Move { get; set; } = HubDataMover.MoveDirectory;

    /// <summary>
    /// Move used for legacy sources: only the listed entries of this Hub are
    /// moved.
    /// </summary>
    internal MoveEntriesDelegate MoveEntries { get; set; } = HubDataMover.MoveEntries;

    /// <summary>Delay seam — replaceable so the lock-retry test runs in zero time.</summary>
    internal Func<int, CancellationToken, Task> Delay { get; set; } = Task.Delay;

    /// <summary>Legacy-location seam.</summary>
    internal string LegacyWorkingDirectory { get; set; } = HubDataMigrationPlanner.DefaultLegacyWorkingDirectory;

    // ---- the task ----------------------------------------------------------

    public async Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // All paths are resolved through the context first, so recipe variables are expanded
        // before any check below runs.
        var appSettingsPath = context.Resolve(AppSettingsPath);

        var oldPath = context.Resolve(OldPath);
        var installPath = context.Resolve(InstallPath);
        var dataPath = context.Resolve(DataPath);

        // Validate up front — before any folder has moved.
        if (string.IsNullOrWhiteSpace(oldPath) || !Path.IsPathFullyQualified(oldPath))
        {
            // A relative path would resolve against the installer's working directory, so only
            // fully qualified paths are accepted.
            throw new InvalidOperationException(
                $"Migration source path is not usable: \"{oldPath}\".");
        }

        if (string.IsNullOrWhiteSpace(dataPath) || !Path.IsPathFullyQualified(dataPath))
        {
            throw new InvalidOperationException(
                $"Data folder path is not usable: \"{dataPath}\".");
        }

        // Nested or equal folders would make the move copy a folder into itself or delete what it
        // just wrote, so any overlap aborts the whole run.
        if (HubDataMigrationPlanner.IsUnder(oldPath, dataPath)
            || HubDataMigrationPlanner.IsUnder(dataPath, oldPath)
            || HubDataMigrationPlanner.PathsEqual(oldPath, dataPath))
        {
            throw new InvalidOperationException(
                $"The data folder (\"{dataPath}\") and the old installation folder (\"{oldPath}\") must be disjoint.");
        }

        // Checked before anything on disk changes: without a store the Settings rows could not
        // follow the moved data, leaving the Hub pointing at emptied folders.
        var connectionString = ReadConnectionString(appSettingsPath)
            ?? throw new InvalidOperationException(
                $"No connection string found in \"{appSettingsPath}\" — the data migration cannot commit its results. " +
                "Nothing was moved.");

        await using var store = await OpenStore(connectionString, cancellationToken).ConfigureAwait(false);

        // 1. Plan: what does each known setting point at, and what would the
        //    move produce? Nothing on disk changes yet.
        var decisions = new List<HubDataMigrationPlanner.Decision>();
        // Every known folder is read and decided before any move, so a failing read aborts with
        // nothing moved.
        foreach (var spec in HubDataMigrationPlanner.Folders)
        {
            var (exists, rowValue) = await store.ReadAsync(spec.SettingName, cancellationToken).ConfigureAwait(false);
            var decision = HubDataMigrationPlanner.Decide(spec, exists, rowValue, oldPath, installPath, dataPath, LegacyWorkingDirectory);
            // The one decision that needs disk state: it reroutes to the old
            // folder only when the data really is there.
            decision = ResolveCrashProbe(decision, rowValue);
            // Decisions keep the order of the planner's folder list; execution later walks them in
            // the same order.
            decisions.Add(decision);

            LogService.Log(DescribeDecision(decision, rowValue));
        }

        // 2. Find this Hub's own entries at the legacy locations. Only entries
        //    this Hub owns are moved from there; other content stays.
        var legacyEntries =
            new Dictionary<HubDataMigrationPlanner.FolderKind, IReadOnlyList<string>>();
        // Only Migrate decisions whose legacy folder exists are scanned; Skip decisions never
        // touch legacy content.
        foreach (var d in decisions.Where(d =>
                     d.Kind == HubDataMigrationPlanner.DecisionKind.Migrate
                     && d.LegacySource is not null && Directory.Exists(d.LegacySource)))
        {
            IReadOnlyList<string> owned = d.Spec.Kind == HubDataMigrationPlanner.FolderKind.FileStorage
                // Unique names and their .pbvar companions.
                ? OwnedFileStorageEntries(await store.ReadStoredFileNamesAsync(cancellationToken).ConfigureAwait(false))
                : OwnedFlowEntries(await store.ReadFlowApplicationIdsAsync(cancellationToken).ConfigureAwait(false));

            // Owned names that are not on disk are dropped, so an empty result means the legacy
            // folder holds only foreign content.
            var present = owned.Where(e =>
                    File.Exists(Path.Join(d.LegacySource, e)) || Directory.Exists(Path.Join(d.LegacySource, e)))
                .ToList();
            if (present.Count > 0)
            {
                legacyEntries[d.Spec.Kind] = present;
                LogService.Log($"Data folder {d.Spec.SettingName}: {present.Count} item(s) of this Hub found at \"{d.LegacySource}\", " +
                               "where Hub versions before the folder repair stored them — they are moved as well.");
            }
            else
            {
                LogService.Log($"Data folder {d.Spec.SettingName}: \"{d.LegacySource}\" exists but holds nothing of this Hub's — left untouched.");
            }
        }

        // 3. Cross-volume refusal — before anything moves.
        var crossVolume = decisions
            .Where(d => d.Kind == HubDataMigrationPlanner.DecisionKind.Migrate)
            .SelectMany(d => new[]
            {
                Directory.Exists(d.Source) ? d.Source : null,
                legacyEntries.ContainsKey(d.Spec.Kind) ? d.LegacySource : null,
            }.Where(s => s is not null).Select(s => (d, s)))
            .Where(x => !string.Equals(GetPathRoot(x.Item2!), GetPathRoot(x.Item1.Target), StringComparison.OrdinalIgnoreCase))
            .Select(x => $"{x.Item1.Spec.SettingName}: \"{x.Item2}\" -> \"{x.Item1.Target}\"")
            .ToList();

        // Throwing here keeps the run all-or-nothing for volume problems, as no folder has moved
        // yet.
        if (crossVolume.Count > 0)
        {
            throw new InvalidOperationException(
                "The Hub data folders live on a different volume than the new data location — moving data across volumes is " +
                "not supported by this installer version. Affected: " + string.Join("; ", crossVolume) + ". Nothing was moved.");
        }

        // 4. Execute: move, count conflicts; only a clean move lets the row go.
        var totalMoved = 0;
        var totalConflicts = 0;
        var migrated = 0;
        var skipped = 0;
        var seeded = 0;
        var folderIndex = 0;

        foreach (var decision in decisions)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Integer share of the bar per folder; with 3 decisions the bases are 0, 33 and 66.
            var basePercent = folderIndex * 100 / decisions.Count;
            folderIndex++;

            if (decision.Kind == HubDataMigrationPlanner.DecisionKind.Skip)
            {
                skipped++;
                continue;
            }

            var spec = decision.Spec;
            var sourceHasData = Directory.Exists(decision.Source);
            // Sampled before the move, because afterwards the source is expected to be empty or
            // hold only conflicts.
            var sourceHadEntriesBefore = sourceHasData && Directory.EnumerateFileSystemEntries(decision.Source).Any();
            var targetHasData = Directory.Exists(decision.Target)
                                && Directory.EnumerateFileSystemEntries(decision.Target).Any();
            // Legacy sources are moved entry by entry from the owned list.
            var hasLegacy = legacyEntries.TryGetValue(spec.Kind, out var ownedLegacy);

            // Neither a source folder nor owned legacy entries: either a re-run after a successful
            // move, a default location with nothing yet, or lost data.
            if (!sourceHasData && !hasLegacy)
            {
                // Already in place (a re-run) vs. genuinely nothing anywhere.
                if (targetHasData)
                {
                    LogService.Log($"{spec.DefaultSubfolder}: already moved to \"{decision.Target}\" — committing the setting.");
                    migrated++;
                }
                else if (decision.AtDefault || HubDataMigrationPlanner.PathsEqual(decision.Source, Path.Combine(oldPath, spec.DefaultSubfolder)))
                {
                    // The source IS the default location: there is nothing to
                    // move, but the setting must still be written so future
                    // data is recorded against the new location.
                    LogService.LogWarning($"{spec.DefaultSubfolder}: no data found at \"{decision.Source}\" — " +
                                          $"nothing to move; the setting is written so future data lands at the new location.");
                    seeded++;
                }
                else
                {
                    // A custom path inside the old installation with no data anywhere means data
                    // is missing; writing the row would hide that, so setup stops.
                    throw new InvalidOperationException(
                        $"{spec.SettingName} points at \"{decision.Source}\" inside the old installation, but no data " +
                        $"exists there or at \"{decision.Target}\". The Hub's data folder is missing — restore it and " +
                        "run setup again.");
                }
            }
            else
            {
                // Progress within one folder is capped at 99% of its share, so the next folder's
                // base is never reached early; with 4 folders, base 25 and done 50 of 100 give 25
                // + 50/4 = 37.
                void Report(int done, int total)
                {
                    progress?.Report(new TaskProgress
                    {
                        Message = $"Moving Hub data: {spec.DefaultSubfolder} ({done}/{total} files)",
                        PercentComplete = basePercent + (Math.Min(99, total == 0 ? 0 : done * 100 / Math.Max(1, total))) / decisions.Count,
                    });
                }

                if (sourceHasData)
                {
                    progress?.Report(new TaskProgress { Message = $"Moving Hub data: {spec.DefaultSubfolder}", PercentComplete = basePercent });

                    // A locked source is retried until the lock is released.
                    var (moved, conflicts) = await WithLockRetryAsync(spec, basePercent, progress,
                        () =>
                        {
                            // Conflicts are files already present at the target; they stay at the
                            // source and are only counted, not overwritten.
                            var count = Move(decision.Source, decision.Target, Report, out var c, cancellationToken);
                            return (count, c);
                        },
                        cancellationToken).ConfigureAwait(false);
                    totalMoved += moved;
                    totalConflicts += conflicts;

                    if (conflicts > 0)
                    {
                        LogService.LogWarning($"{spec.DefaultSubfolder}: {conflicts} file(s) already existed at the new location and were " +
                                              "left in the old folder — the old folder will not be removed while they remain.");
                    }

                    // An empty source may legitimately give an empty target, so the check only
                    // applies when the source held something.
                    if (sourceHadEntriesBefore)
                    {
                        // Guards the commit: the setting is upserted below only if the target
                        // really received content.
                        if (!Directory.Exists(decision.Target) || !Directory.EnumerateFileSystemEntries(decision.Target).Any())
                        {
                            throw new InvalidOperationException(
                                $"Moving \"{decision.Source}\" to \"{decision.Target}\" produced an empty target — " +
                                "aborting before the setting is committed.");
                        }
                    }
                }

                if (hasLegacy)
                {
                    progress?.Report(new TaskProgress { Message = $"Moving Hub data: {spec.DefaultSubfolder} (from {decision.LegacySource})", PercentComplete = basePercent });
                    var (legacyMoved, legacyConflicts) = await WithLockRetryAsync(spec, basePercent, progress,
                        () =>
                        {
                            var count = MoveEntries(decision.LegacySource!, decision.Target, ownedLegacy!, out var c, cancellationToken);
                            return (count, c);
                        },
                        cancellationToken).ConfigureAwait(false);

                    // Certificate folders are copied, not moved, so the files
                    // also stay at their original location.
                    var certificates = 0;
                    // Only the Flows folder carries certificate subfolders; FileStorage moves
                    // owned entries alone.
                    if (spec.Kind == HubDataMigrationPlanner.FolderKind.Flows)
                    {
                        foreach (var folder in FlowCertificateFolders)
                        {
                            certificates += HubDataMover.CopyMissingFiles(
                                Path.Combine(decision.LegacySource!, folder),
                                Path.Combine(decision.Target, folder),
                                cancellationToken);
                        }
                    }

                    // Legacy conflicts are logged but not added to totalConflicts, so the
                    // published conflict count covers only the main source move.
                    totalMoved += legacyMoved;
                    LogService.Log($"{spec.DefaultSubfolder}: moved {legacyMoved} item(s) from \"{decision.LegacySource}\"" +
                                   (certificates > 0 ? $", copied {certificates} certificate file(s)" : string.Empty) + ".");
                    if (legacyConflicts > 0)
                    {
                        LogService.LogWarning($"{spec.DefaultSubfolder}: {legacyConflicts} item(s) at \"{decision.LegacySource}\" already existed at " +
                                              $"\"{decision.Target}\" and were left where they are.");
                    }

                    if (!Directory.Exists(decision.Target) || !Directory.EnumerateFileSystemEntries(decision.Target).Any())
                    {
                        throw new InvalidOperationException(
                            $"Moving this Hub's data from \"{decision.LegacySource}\" to \"{decision.Target}\" produced an " +
                            "empty target — aborting before the setting is committed.");
                    }
                }

                // Reached only after every check passed; a throw above leaves this folder's row
                // and all later rows unwritten.
                migrated++;
            }

            // Runs for migrated, already-moved and seeded folders, but never for Skip decisions,
            // which continue before this point.
            await store.UpsertAsync(spec.SettingName, decision.NewValue, "PlainText", spec.SettingDescription, cancellationToken)
                .ConfigureAwait(false);
        }

        // 5. Uninstall guard.
        context.SetVariable(CompletedFlagVariable, bool.TrueString);
        // Set only after every folder committed; a throw anywhere above leaves both variables
        // unset.
        context.SetVariable(ConflictCountVariable, totalConflicts.ToString());

        var summary = $"Hub data migration: {migrated} folder(s) migrated, {seeded} seeded, {skipped} left untouched, {totalMoved} item(s) moved, {totalConflicts} conflict(s).";
        LogService.Log(summary);
        progress?.Report(new TaskProgress { Message = summary, PercentComplete = 100 });
    }

    /// <summary>
    /// Runs a folder move, waiting out a briefly locked source.
    /// </summary>
    private async Task<(int Moved, int Conflicts)> WithLockRetryAsync(
        HubDataMigrationPlanner.FolderSpec spec, int basePercent,
        IProgress<TaskProgress>? progress, Func<(int Moved, int Conflicts)> move, CancellationToken ct)
    {
        // The budget is measured from the first attempt, so repeated failures share one time limit
        // rather than each getting a fresh one.
        var lockWait = Stopwatch.StartNew();
        while (true)
        {
            try
            {
                // A move that fails part-way is re-run as a whole; items already at the target
                // then show up as conflicts.
                return move();
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // Gives up before a wait that would overrun the budget; with 240000 ms and 5000 ms
                // steps, roughly 48 retries are made.
                if (lockWait.ElapsedMilliseconds + LockRetryDelayMs > LockRetryBudgetMs)
                {
                    // Rethrows the original exception so the caller sees the real lock error once
                    // the budget is spent.
                    throw;
                }

                LogService.Log($"{spec.DefaultSubfolder}: still locked ({ex.Message.TrimEnd('.')}) — most likely the old " +
                               $"installation's worker process is shutting down; retrying " +
                               $"({lockWait.ElapsedMilliseconds / 1000}s of {LockRetryBudgetMs / 1000}s).");
                progress?.Report(new TaskProgress
                {
                    Message = $"Waiting for the old installation to release {spec.DefaultSubfolder} " +
                              $"({lockWait.ElapsedMilliseconds / 1000}s)",
                    PercentComplete = basePercent,
                });
                // Cancellation during the wait ends the retry loop with the token's exception.
                await Delay(LockRetryDelayMs, ct).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// The top-level names a FileStorage move owns: each stored file's unique
    /// name and, next to it, its <c>.pbvar</c> companion.
    /// </summary>
    internal static IReadOnlyList<string> OwnedFileStorageEntries(IEnumerable<string> uniqueNamesOnDisk)
    {
        // Blank names are dropped and names trimmed; "a.dat" yields "a.dat" and "a.pbvar".
        // Duplicates differing only in case collapse into one entry.
        return uniqueNamesOnDisk
            .Where(n => !string.IsNullOrWhiteSpace(n))
            .SelectMany(n => new[] { n.Trim(), Path.GetFileNameWithoutExtension(n.Trim()) + ".pbvar" })
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// The Flows entries this Hub owns: each flow's own folder plus its
    /// <c>.pbfx</c> and <c>.pbmx</c> files, named by the application ID.
    /// </summary>
    internal static IReadOnlyList<string> OwnedFlowEntries(IEnumerable<string> applicationIds)
    {
        // Entries are relative to the legacy root and sit under a Flows subfolder; an ID "x"
        // yields Flows\x, Flows\x.pbfx and Flows\x.pbmx.
        return applicationIds
            .Where(id => !string.IsNullOrWhiteSpace(id))
            .SelectMany(id => new[]
            {
                Path.Combine("Flows", id.Trim()),
                Path.Combine("Flows", id.Trim() + ".pbfx"),
                Path.Combine("Flows", id.Trim() + ".pbmx"),
            })
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Probes a <see cref="HubDataMigrationPlanner.DecisionKind.CrashSignatureProbe"/>
    /// decision against disk: when its path holds no data while
    /// <see cref="HubDataMigrationPlanner.Decision.Source"/> does, it is the
    /// leftover of an interrupted migration and must be <em>re-migrated</em>
    /// from the old folder.
    /// </summary>
    private static HubDataMigrationPlanner.Decision ResolveCrashProbe(
        HubDataMigrationPlanner.Decision decision, string? rowValue)
    {
        // Any other kind passes through unchanged.
        if (decision.Kind != HubDataMigrationPlanner.DecisionKind.CrashSignatureProbe)
        {
            return decision;
        }

        // Trailing separators are cut so "C:\data\" and "C:\data" probe the same folder; a null or
        // blank row counts as no data at the target.
        var trimmed = rowValue?.Trim().TrimEnd('\\', '/');
        var missingAtTarget = string.IsNullOrEmpty(trimmed)
                              || !Directory.Exists(trimmed)
                              || !Directory.EnumerateFileSystemEntries(trimmed).Any();
        var dataAtSource = Directory.Exists(decision.Source)
                           && Directory.EnumerateFileSystemEntries(decision.Source).Any();

        if (missingAtTarget && dataAtSource)
        {
            LogService.LogWarning($"{decision.Spec.SettingName} points inside the NEW installation folder but holds no data, while " +
                                  $"\"{decision.Source}\" does — treating this as the leftover of an interrupted migration and " +
                                  "moving the data from the old folder.");
            // atDefault is false, so if the source empties later, the re-run path treats it as an
            // already-moved folder rather than a seed.
            return HubDataMigrationPlanner.Decision.Migrate(
                decision.Spec, decision.Source, decision.Target, decision.NewValue, atDefault: false);
        }

        // Data present at the new location, or nothing at either place: the row is left as it is.
        return HubDataMigrationPlanner.Decision.Skip(
            decision.Spec, "points inside the new installation folder and holds data — left untouched");
    }

    private static string DescribeDecision(HubDataMigrationPlanner.Decision decision, string? rowValue)
    {
        // An empty row value means the setting is absent or blank and the default location
        // applies.
        var row = string.IsNullOrEmpty(rowValue) ? "(default)" : $"\"{rowValue}\"";
        return decision.Kind switch
        {
            HubDataMigrationPlanner.DecisionKind.Migrate =>
                $"Data folder {decision.Spec.SettingName} {row}: migrating \"{decision.Source}\" -> \"{decision.Target}\".",
            _ => $"Data folder {decision.Spec.SettingName} {row}: {decision.Reason}.",
        };
    }
}
