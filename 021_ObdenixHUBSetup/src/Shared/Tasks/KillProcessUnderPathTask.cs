using System.Diagnostics;
using Obdenix.HUB.Setup.Shared.Services;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace Obdenix.HUB.Setup.Shared.Tasks;

/// <summary>
/// Kills every process with a given name whose image path lies within this
/// install folder. Other Hub installations on the same machine run the same
/// executable from their own folders and must not be affected.
///
/// Some processes have an image path that cannot be read. Those are left
/// running and reported.
/// </summary>
public class KillProcessUnderPathTask : ISetupTask
{
    /// <summary>Process name without ".exe".</summary>
    public string ProcessName { get; set; } = string.Empty;
    /// <summary>Root folder of THIS install; only processes whose image path lies
    /// within it are killed.</summary>
    public string InstallPath { get; set; } = string.Empty;
    /// <summary>Max wait for termination per killed process (ms).</summary>
    public int ExitTimeoutMs { get; set; } = 10_000;

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        var name = context.Resolve(ProcessName);
        var installPath = context.Resolve(InstallPath);
        // No name means nothing to match; the task quietly does nothing.
        if (string.IsNullOrWhiteSpace(name)) return Task.CompletedTask;

        // Without an installation root nothing can ever be safely identified as
        // ours — guard against killing every same-named process.
        if (string.IsNullOrWhiteSpace(installPath))
        {
            progress?.Report(new TaskProgress
            {
                Message = $"No install path known — leaving all processes named '{name}' running.",
            });
            return Task.CompletedTask;
        }

        progress?.Report(new TaskProgress { Message = $"Killing process: {name} (only under {installPath})" });

        var killed = 0;
        var skipped = 0;
        // An enumeration failure yields an empty list, so the task reports "none found" instead of
        // throwing.
        foreach (var process in GetProcessesByNameSafe(name))
        {
            // Every Process from the list is disposed, including ones skipped below.
            using (process)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var imagePath = TryGetImagePath(process);
                // An unreadable path could belong to another installation, so it is counted as
                // skipped, never killed.
                if (imagePath is null)
                {
                    skipped++;
                    progress?.Report(new TaskProgress
                    {
                        Message = $"Process '{name}' (PID {SafePid(process)}): image path unreadable — leaving it running.",
                    });
                    continue;
                }

                // Same executable name can run from another Hub's folder; only a path inside this
                // install proves ownership.
                if (!IsUnderInstallPath(imagePath, installPath))
                {
                    skipped++;
                    progress?.Report(new TaskProgress
                    {
                        Message = $"Process '{name}' (PID {SafePid(process)}) runs from '{imagePath}', not this install — leaving it (another Hub is active).",
                    });
                    continue;
                }

                try
                {
                    process.Kill();
                    // The wait is capped at ExitTimeoutMs; a process still alive after it is
                    // counted as killed anyway.
                    process.WaitForExit(ExitTimeoutMs);
                    killed++;
                }
                catch (Exception ex)
                {
                    progress?.Report(new TaskProgress
                    {
                        Message = $"Could not stop process '{name}' (PID {SafePid(process)}): {ex.Message}",
                    });
                }
            }
        }

        // Skipped counts both unreadable and foreign processes, e.g. 2 killed, 1 skipped gives
        // "Killed 2 ... (1 left running)".
        progress?.Report(new TaskProgress
        {
            Message = killed == 0 && skipped == 0
                ? $"No processes named '{name}' found"
                : $"Killed {killed} process(es) named '{name}' belonging to this install ({skipped} left running).",
        });
        return Task.CompletedTask;
    }

    /// <summary>
    /// Whether <paramref name="imagePath"/> lies within <paramref name="installPath"/>.
    /// </summary>
    internal static bool IsUnderInstallPath(string imagePath, string installPath)
        => ProcessPathScope.IsUnderInstallPath(imagePath, installPath);

    private static IEnumerable<Process> GetProcessesByNameSafe(string name)
    {
        try
        {
            return Process.GetProcessesByName(name);
        }
        catch
        {
            return Array.Empty<Process>();
        }
    }

    /// <summary>
    /// Reading Id can throw once the process has gone; -1 keeps the progress message intact.
    /// </summary>
    private static int SafePid(Process process)
    {
        try
        {
            return process.Id;
        }
        catch
        {
            return -1;
        }
    }

    private static string? TryGetImagePath(Process process) =>
        ProcessPathScope.TryGetImagePath(process);
}
