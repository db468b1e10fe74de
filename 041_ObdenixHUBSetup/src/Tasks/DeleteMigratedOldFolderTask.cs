using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;
using Obdenix.HUB.Setup.Services;
using Obdenix.HUB.Setup.Shared.Services;

namespace Obdenix.HUB.Setup.Tasks
{
    /// <summary>
    /// Removes the old installation folder once its data has been migrated.
    ///
    /// <para>Safety rails, in order: the run must report the migration complete AND zero
    /// conflicts; the target must pass strict validation (full path, not a drive root, not an
    /// NTFS reparse point, not overlapping the install/data paths, and must actually look like
    /// an old Hub installation); and the live settings must <em>not</em> point back into the
    /// target. Anything else keeps the folder — never deletes blind. A folder that could not
    /// be fully removed (e.g. files still locked) is recorded for a later run.</para>
    /// </summary>
    public class DeleteMigratedOldFolderTask : ISetupTask
    {
        /// <summary>
        /// Injectable connection reader for the "do not delete if referenced" check (defaults
        /// to the production <see cref="HubConnectionString.TryRead(string?)"/>).
        /// </summary>
        internal Func<string?, string?> ReadConnectionString { get; set; } =
            HubConnectionString.TryRead;

        /// <summary>
        /// Injectable store opener for the same check (defaults to the production
        /// <see cref="HubSettingsSql.OpenAsync(string, CancellationToken)"/>).
        /// </summary>
        internal Func<string, CancellationToken, Task<IHubSettingsStore>> OpenStore { get; set; } =
            HubSettingsSql.OpenAsync;

        /// <summary>Old workspace root to remove. Supports <c>{variable}</c>. When empty or missing: nothing to do.</summary>
        public string OldPath { get; set; } = string.Empty;

        /// <summary>Resolved install folder — must not overlap the folder to remove. Supports <c>{variable}</c>.</summary>
        public string InstallPath { get; set; } = string.Empty;

        /// <summary>Resolved service/data folder — likewise. Supports <c>{variable}</c>.</summary>
        public string DataPath { get; set; } = string.Empty;

        /// <summary>The Hub's <c>appsettings.json</c> — its data settings must not reference the folder to remove. Supports <c>{variable}</c>.</summary>
        public string AppSettingsPath { get; set; } = string.Empty;

        /// <summary>Run variable set by the migration task. Default: <c>{HubDataMigrationComplete}</c>.</summary>
        public string CompletedFlagVariable { get; set; } = "{HubDataMigrationComplete}";

        /// <summary>Run variable the migration task fills with its conflict count. Default: <c>{HubDataMigrationConflicts}</c>.</summary>
        public string ConflictCountVariable { get; set; } = "{HubDataMigrationConflicts}";

        /// <summary>
        /// Run variable recording a folder that was verified safe but not fully removable
        /// (files still locked). Default: <c>HubPendingOldFolder</c>.
        /// </summary>
        public string PendingVariable { get; set; } = "HubPendingOldFolder";

        /// <summary>
        /// Whether the migration's own completion signals must be present (default). Off only
        /// for manual re-runs pointed at a folder directly.
        /// </summary>
        public string RequireCompletionSignals { get; set; } = "True";

        public async Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
        {
            string? oldPath = context.Resolve(this.OldPath);
            string installPath = context.Resolve(this.InstallPath);
            string dataPath = context.Resolve(this.DataPath);

            try
            {
                // This check sits inside the try, so even a failing Resolve or existence check is
                // logged and the folder is kept.
                if (string.IsNullOrWhiteSpace(oldPath) || !Directory.Exists(oldPath))
                {
                    // Nothing there — nothing to remove.
                    return;
                }

                // Only the literal "False" turns the signals off; any other value, including
                // empty, keeps them required.
                bool requireSignals = !string.Equals(context.Resolve(this.RequireCompletionSignals),
                    "False", StringComparison.OrdinalIgnoreCase);
                if (requireSignals)
                {
                    if (!string.Equals(context.Resolve(this.CompletedFlagVariable), "True", StringComparison.OrdinalIgnoreCase))
                    {
                        LogService.LogWarning(
                            $"Old folder \"{oldPath}\" kept: the data migration did not report completion.");
                        return;
                    }

                    string conflicts = context.Resolve(this.ConflictCountVariable);
                    // The count must be exactly "0"; an empty or unresolved value such as
                    // "{HubDataMigrationConflicts}" also keeps the folder.
                    if (!string.Equals(conflicts, "0", StringComparison.Ordinal))
                    {
                        // Conflicted files still exist only in the old folder — keep it.
                        LogService.LogWarning(
                            $"Old folder \"{oldPath}\" kept: {conflicts} file(s) conflicted during the move and still live there.");
                        return;
                    }
                }

                // Rules: full path, not a root, no reparse point, no overlap, looks like old Hub.
                if (!IsDeletableOldInstallDir(oldPath, installPath, dataPath, out string? refusal))
                {
                    LogService.LogWarning($"Old folder \"{oldPath}\" kept: {refusal}.");
                    return;
                }

                // Rule: the live settings must not point back into it.
                bool notReferenced = await SettingsPointOutsideAsync(
                    context.Resolve(this.AppSettingsPath), oldPath, cancellationToken).ConfigureAwait(false);
                if (!notReferenced)
                {
                    LogService.LogWarning($"Old folder \"{oldPath}\" kept: the Hub's data settings still reference it.");
                    return;
                }

                progress?.Report(new TaskProgress { Message = "Removing the old installation folder" });

                // Deletion starts only after every guard above has passed; from here the task only
                // counts what it cannot remove.
                int leftovers =
                    DeleteRecursively(new DirectoryInfo(oldPath), cancellationToken);

                if (leftovers == 0)
                {
                    LogService.Log($"Old installation folder removed: \"{oldPath}\".");
                    // A full removal clears any pending record, so a later run does not retry a
                    // folder that is already gone.
                    context.SetVariable(this.PendingVariable, string.Empty);
                }
                else
                {
                    // Record it for a next run (or manual removal).
                    LogService.LogWarning(
                        $"Could NOT fully remove \"{oldPath}\" — {leftovers} item(s) still present, likely locked. " +
                        $"They can be deleted manually; a later setup run will also retry.");
                    // The path is stored only after it passed validation, so a later run picks up
                    // a folder already judged safe to delete.
                    context.SetVariable(this.PendingVariable, oldPath);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so the run stops; every other failure is swallowed and
                // the folder stays.
                throw;
            }
            catch (Exception ex)
            {
                LogService.LogWarning($"Removing the old installation folder failed (kept): {ex.Message}");
            }
        }

        /// <summary>
        /// Pure target validation. A drive root, a non-absolute path, an NTFS reparse point, an
        /// overlap with the install or data path, or a folder that does not look like an old
        /// Hub installation is refused — better to keep stale files than to delete something wrong.
        /// </summary>
        internal static bool IsDeletableOldInstallDir(string oldPath, string installPath, string dataPath, out string? refusal)
        {
            refusal = null;

            try
            {
                // A relative path would resolve against the current directory, which could point
                // anywhere, so it is refused before GetFullPath.
                if (!Path.IsPathFullyQualified(oldPath))
                {
                    refusal = "the path is not fully qualified";
                    return false;
                }

                string target = Path.GetFullPath(oldPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                // Both sides are trimmed the same way, so "C:\" becomes "C:" and matches its
                // trimmed root, which makes a drive root refused.
                string? root = Path.GetPathRoot(target)?.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                if (string.IsNullOrEmpty(target) || string.Equals(target, root, StringComparison.OrdinalIgnoreCase))
                {
                    refusal = "the path is a drive or share root";
                    return false;
                }

                // The raw attributes cover junctions and symlinks alike.
                DirectoryInfo di = new DirectoryInfo(target);
                // Deleting through a junction would remove the linked target's contents, so any
                // reparse point ends validation.
                if ((di.Attributes & FileAttributes.ReparsePoint) != 0)
                {
                    refusal = "the folder is a reparse point (junction/symlink)";
                    return false;
                }

                // No overlap with where the Hub lives now.
                foreach (string currentPath in new[] { installPath, dataPath })
                {
                    if (string.IsNullOrWhiteSpace(currentPath))
                        continue;
                    // Overlap is checked in both directions: the old folder must not be inside the
                    // install or data folder, nor contain either.
                    if (HubDataMigrationPlanner.PathsEqual(target, currentPath)
                        || HubDataMigrationPlanner.IsUnder(target, currentPath)
                        || HubDataMigrationPlanner.IsUnder(currentPath, target))
                    {
                        refusal = $"the path overlaps \"{currentPath}\"";
                        return false;
                    }
                }

                // "Really looks like the old Hub": at least one Obdenix.HUB*.dll at the top level.
                bool looksLikeOldHub = Directory
                    .EnumerateFiles(target, "Obdenix.HUB*.dll", SearchOption.TopDirectoryOnly)
                    .Any();
                if (!looksLikeOldHub)
                {
                    refusal = "the folder does not look like the old Hub installation (no Obdenix.HUB*.dll)";
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any I/O error during validation counts as a refusal, so a folder that cannot be
                // inspected is never deleted.
                refusal = $"it could not be verified as safe to delete ({ex.Message})";
                return false;
            }
        }

        /// <summary>
        /// After a successful migration the Hub's data settings point at the new folders, so a
        /// current setting that still resolves to or below <paramref name="oldPath"/> means the
        /// folder is still referenced — keep it. Missing or unreadable settings also keep it.
        /// </summary>
        private async Task<bool> SettingsPointOutsideAsync(string? appSettingsPath, string oldPath, CancellationToken ct)
        {
            try
            {
                string? connectionString = this.ReadConnectionString(appSettingsPath);
                if (connectionString == null)
                {
                    // Without a readable connection string nothing can be verified, so the folder
                    // is treated as still referenced.
                    return false;
                }

                await using IHubSettingsStore store = await this.OpenStore(connectionString, ct).ConfigureAwait(false);
                foreach (HubDataMigrationPlanner.FolderSpec spec in HubDataMigrationPlanner.Folders)
                {
                    (bool exists, string? value) = await store
                        .ReadAsync(spec.SettingName, ct).ConfigureAwait(false);

                    // A missing or blank setting would fall back to a default that may lie inside
                    // the old folder, so it counts as referenced.
                    bool relative = !exists || string.IsNullOrWhiteSpace(value) ||
                        (spec.Kind == HubDataMigrationPlanner.FolderKind.BoxUpdate
                            && value!.Trim() == @"\"); // the resolver's relative sentinel
                    if (relative)
                    {
                        return false;
                    }

                    string trimmed = value!.Trim().TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    // Relative values are resolved against the old folder, since that is where
                    // they would have pointed before the move.
                    string resolved = Path.IsPathFullyQualified(trimmed)
                        ? trimmed
                        : Path.GetFullPath(Path.Join(oldPath, trimmed));

                    // Any setting that equals the old folder or lies below it keeps the whole
                    // folder, so one match is enough to stop.
                    if (HubDataMigrationPlanner.PathsEqual(resolved, oldPath) || HubDataMigrationPlanner.IsUnder(oldPath, resolved))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch
            {
                // Any store or read error counts as referenced, so a failure here never leads to a
                // delete.
                return false;
            }
        }

        /// <summary>
        /// Bottom-up recursive delete (files before folders) that never throws — every object
        /// that could not be removed is simply counted as a leftover.
        /// </summary>
        private static int DeleteRecursively(DirectoryInfo dir, CancellationToken ct)
        {
            int leftovers = 0;

            // Subfolders are emptied first, because Directory.Delete without recursion only
            // removes an empty folder.
            foreach (DirectoryInfo sub in SafeChildren(dir, d => d.EnumerateDirectories()))
            {
                ct.ThrowIfCancellationRequested();
                if ((sub.Attributes & FileAttributes.ReparsePoint) != 0)
                {
                    // A junction or symlink is removed as a link only; its target is left alone.
                    try
                    {
                        sub.Delete();
                    }
                    catch
                    {
                        leftovers++;
                    }
                    continue;
                }
                leftovers += DeleteRecursively(sub, ct);
            }

            foreach (FileInfo file in SafeChildren(dir, d => d.EnumerateFiles()))
            {
                ct.ThrowIfCancellationRequested();
                try
                {
                    // A read-only file cannot be deleted, so the flag is cleared first; a failure
                    // at either step adds one leftover.
                    if ((file.Attributes & FileAttributes.ReadOnly) != 0)
                    {
                        file.Attributes &= ~FileAttributes.ReadOnly;
                    }
                    file.Delete();
                }
                catch
                {
                    leftovers++;
                }
            }

            try
            {
                // This fails while any child is left over, so the folder itself then adds one more
                // to the count.
                dir.Delete();
            }
            catch
            {
                leftovers++;
            }

            return leftovers;
        }

        private static IEnumerable<T> SafeChildren<T>(DirectoryInfo dir, Func<DirectoryInfo, IEnumerable<T>> select)
        {
            try
            {
                // ToList forces the listing here, so access errors are caught now and an
                // unreadable folder yields no children.
                return select(dir).ToList();
            }
            catch
            {
                return Enumerable.Empty<T>();
            }
        }
    }
}
