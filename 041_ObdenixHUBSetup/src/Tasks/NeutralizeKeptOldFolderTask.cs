/*
 * Retires a kept previous installation folder in one pass. ExecuteAsync resolves the old path and
 * returns at once when it is blank or absent. Otherwise it deletes the Uninstall folder and
 * uninstall.exe, and renames appsettings.json to appsettings.json.migrated. Each step goes through
 * a helper that catches any exception and logs a warning, so a failed step neither stops the later
 * ones nor fails the task.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.HUB.Setup.Services;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace Obdenix.HUB.Setup.Tasks;

/// <summary>
/// Retires the previous installation folder when the user chose to keep it:
/// removes the obsolete Uninstall data and the legacy installer's
/// <c>uninstall.exe</c>, and renames <c>appsettings.json</c> to
/// <c>appsettings.json.migrated</c> so the folder no longer looks like an
/// installation.
/// </summary>
public class NeutralizeKeptOldFolderTask : ISetupTask
{
    /// <summary>The previous installation's folder (resolved path).</summary>
    public string OldPath { get; set; } = string.Empty;

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        var oldPath = context.Resolve(OldPath);
        // A blank or nonexistent folder makes the task a no-op rather than an error, with no
        // progress report or log entry.
        if (string.IsNullOrWhiteSpace(oldPath) || !Directory.Exists(oldPath))
        {
            return Task.CompletedTask;
        }

        progress?.Report(new TaskProgress { Message = "Retiring the old installation folder (kept)" });

        TryDeleteDirectory(Path.Combine(oldPath, "Uninstall"), "the old folder's Uninstall data");
        TryDeleteFile(Path.Combine(oldPath, "uninstall.exe"), "the old folder's legacy uninstaller");
        TryRename(Path.Combine(oldPath, "appsettings.json"), Path.Combine(oldPath, "appsettings.json.migrated"));

        LogService.Log($"Old installation folder kept at \"{oldPath}\" (its configuration was renamed to " +
                       "appsettings.json.migrated so the folder no longer counts as an installation). " +
                       "Delete the folder manually once it is no longer needed.");
        return Task.CompletedTask;
    }

    private static void TryDeleteDirectory(string path, string what)
    {
        try
        {
            if (Directory.Exists(path))
            {
                // Passing true deletes the folder with all its contents; a non-recursive delete
                // throws on a non-empty folder.
                Directory.Delete(path, true);
            }
        }
        catch (Exception ex)
        {
            LogService.LogWarning($"Could not remove {what} (\"{path}\"): {ex.Message}");
        }
    }

    private static void TryDeleteFile(string path, string what)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception ex)
        {
            LogService.LogWarning($"Could not remove {what} (\"{path}\"): {ex.Message}");
        }
    }

    private static void TryRename(string from, string to)
    {
        try
        {
            // A missing appsettings.json returns quietly, so a re-run after a successful rename
            // changes nothing.
            if (!File.Exists(from))
            {
                return;
            }

            // An existing appsettings.json.migrated is deleted first because File.Move(from, to)
            // without the overwrite flag throws when the target already exists.
            if (File.Exists(to))
            {
                File.Delete(to);
            }

            File.Move(from, to);
        }
        catch (Exception ex)
        {
            LogService.LogWarning($"Could not rename \"{from}\": {ex.Message}");
        }
    }
}
