/*
 * Resolves Path through the task context and, when the file exists, clears its read-only flag,
 * deletes it and reports progress. An empty path or an absent file ends the step without a
 * message, and any failure is only logged as a warning, so the install goes on.
 */
using Obdenix.HUB.Setup.Services;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.HUB.Setup.Tasks;

/// <summary>
/// Removes an IIS-era web.config that the Windows service, which hosts Kestrel directly, does not read.
/// </summary>
public class RemoveLegacyWebConfigTask : ISetupTask
{
    public string Path { get; set; } = string.Empty;

    public RemoveLegacyWebConfigTask() { }

    public RemoveLegacyWebConfigTask(string path)
    {
        Path = path;
    }

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        var path = context.Resolve(Path);
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
        {
            return Task.CompletedTask;
        }

        try
        {
            var attributes = File.GetAttributes(path);
            // File.Delete throws on a read-only file, so only that bit is cleared and the other
            // attributes are kept.
            if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                File.SetAttributes(path, attributes & ~FileAttributes.ReadOnly);
            }

            File.Delete(path);
            LogService.Log($"Removed the IIS-era web.config ({path}). The Windows service hosts Kestrel directly and does not read it.");
            // Progress is reported only after the delete has succeeded.
            progress?.Report(new TaskProgress { Message = "Removing the IIS-era web.config" });
        }
        catch (Exception ex)
        {
            // The installation works without this; the file is merely stale.
            LogService.LogWarning($"Could not remove the IIS-era web.config ({path}): {ex.Message}. " +
                                  "It is not used by the Windows service and can be deleted manually.");
        }

        return Task.CompletedTask;
    }
}
