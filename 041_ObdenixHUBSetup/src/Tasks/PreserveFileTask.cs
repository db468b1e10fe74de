using Obdenix.HUB.Setup.Services;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.HUB.Setup.Tasks;

/// <summary>
/// Preserves a file across a deployment and restores it afterwards.
/// <see cref="PreserveMode.Backup"/> records whether the file existed in the <see cref="TargetVariable"/>
/// variable and copies it to <c>&lt;path&gt;.installerbak</c>; <see cref="PreserveMode.Restore"/> puts the
/// backup back over the freshly deployed file and removes it. A missing file is not an error.
/// </summary>
public class PreserveFileTask : ISetupTask
{
    public enum PreserveMode
    {
        Backup,
        Restore
    }

    public string FilePath { get; set; } = string.Empty;

    public PreserveMode Mode { get; set; }

    public string TargetVariable { get; set; } = string.Empty;

    public PreserveFileTask() { }

    public PreserveFileTask(string filePath, PreserveMode mode)
    {
        FilePath = filePath;
        Mode = mode;
    }

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        var path = context.Resolve(FilePath);
        if (string.IsNullOrEmpty(path))
        {
            return Task.CompletedTask;
        }

        // The backup sits next to the file, so Backup and Restore runs for the same path always
        // agree on its name.
        var backup = path + ".installerbak";

        if (Mode == PreserveMode.Backup)
        {
            // A backup left behind by an interrupted run is resolved first, so it never overwrites
            // the current file's backup blindly.
            RecoverFromInterruptedRun(path, backup);

            if (!string.IsNullOrEmpty(TargetVariable))
            {
                // Recorded as the strings "True"/"False" so later steps can branch on whether a
                // configuration existed before.
                context.SetVariable(TargetVariable, File.Exists(path) ? "True" : "False");
            }

            if (File.Exists(path))
            {
                try
                {
                    File.Copy(path, backup, overwrite: true);
                }
                catch (Exception ex)
                {
                    LogService.LogError($"Backup of '{path}' failed.", ex);
                    // Thrown before any file is deployed, so aborting here leaves the installation
                    // unchanged.
                    throw new InvalidOperationException(
                        $"Could not back up '{path}' before deploying ({ex.Message}). " +
                        "The existing configuration would be lost — install aborted before any change.", ex);
                }

                progress?.Report(new TaskProgress { Message = $"Preserving existing {Path.GetFileName(path)}" });
            }
        }
        else if (File.Exists(backup))
        {
            try
            {
                File.Copy(backup, path, overwrite: true);
                // Delete comes after a successful copy only, so a failed copy always leaves the
                // backup in place.
                File.Delete(backup);
            }
            catch (Exception ex)
            {
                LogService.LogError($"Restore of '{path}' failed.", ex);
                throw new InvalidOperationException(
                    $"Could not restore the preserved configuration to '{path}' ({ex.Message}). " +
                    $"Your previous configuration is kept at '{backup}' — copy it back manually.", ex);
            }

            progress?.Report(new TaskProgress { Message = $"Restored existing {Path.GetFileName(path)}" });
            LogService.Log($"Restored preserved file over deployed default: {path}");
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Resolves a <c>&lt;path&gt;.installerbak</c> left behind by an interrupted run: an identical backup is
    /// deleted, any other one is restored over the current file.
    /// </summary>
    private static void RecoverFromInterruptedRun(string path, string backup)
    {
        if (!File.Exists(backup))
        {
            return;
        }

        try
        {
            // Byte-for-byte comparison; a missing current file always takes the restore branch.
            if (File.Exists(path) && File.ReadAllBytes(path).AsSpan().SequenceEqual(File.ReadAllBytes(backup)))
            {
                // Identical content: the restore already happened, only the cleanup was skipped.
                File.Delete(backup);
                return;
            }

            // Any difference means the previous run stopped before restoring, so the backup is the
            // real configuration. The backup stays and is refreshed by the copy that follows.
            File.Copy(backup, path, overwrite: true);
            LogService.LogWarning(
                $"A previous run left '{Path.GetFileName(backup)}' behind: it was interrupted after deploying the program " +
                $"files but before restoring the preserved configuration, so '{path}' held the shipped defaults. " +
                $"The preserved configuration has been put back.");
        }
        catch (Exception ex)
        {
            LogService.LogError($"Could not recover '{path}' from the interrupted run's backup.", ex);
            // Aborts rather than continue, because a new backup would overwrite the only copy of
            // the old configuration.
            throw new InvalidOperationException(
                $"'{backup}' is left over from an interrupted run and could not be restored to '{path}' ({ex.Message}). " +
                "Compare the two files, keep the right one as appsettings.json, delete the backup and run setup again.", ex);
        }
    }
}
