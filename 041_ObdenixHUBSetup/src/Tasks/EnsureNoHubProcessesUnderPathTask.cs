using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.HUB.Setup.Services;
using Obdenix.HUB.Setup.Shared.Services;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace Obdenix.HUB.Setup.Tasks;

/// <summary>
/// Stops every running Hub process whose executable lives under <see cref="Path"/>.
///
/// Processes whose image path cannot be read are left running (warned); if any Hub process
/// in scope survives the stop attempt the task fails.
/// </summary>
public class EnsureNoHubProcessesUnderPathTask : ISetupTask
{
    /// <summary>Install path whose Hub processes must be stopped.</summary>
    public string Path { get; set; } = string.Empty;

    /// <summary>Semicolon-separated executable names (without .exe).</summary>
    public string ProcessNames { get; set; } = string.Empty;

    /// <summary>
    /// Per-process wait for exit after the kill; the rescan below, not this wait, decides success.
    /// </summary>
    public int ExitTimeoutMs { get; set; } = 10_000;

    /// <summary>(pid, image path or null) for every process by name — test seam.</summary>
    internal Func<string, IEnumerable<(int Pid, string? ImagePath)>> EnumerateProcesses { get; set; } = EnumerateByName;

    /// <summary>
    /// Test seam taking (pid, timeout in ms).
    /// </summary>
    internal Action<int, int> KillProcessTree { get; set; } = KillTree;

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        var path = context.Resolve(Path);
        var names = context.Resolve(ProcessNames);

        // With no path to scope by, nothing is stopped, because matching by name alone could kill
        // processes of other installations.
        if (string.IsNullOrWhiteSpace(path))
        {
            return Task.CompletedTask;
        }

        var processNames = (names ?? string.Empty).Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        progress?.Report(new TaskProgress { Message = "Checking for Hub processes in the old installation folder" });

        foreach (var name in processNames)
        {
            cancellationToken.ThrowIfCancellationRequested();

            foreach (var (pid, imagePath) in EnumerateProcesses(name))
            {
                // A process is stopped only when its image path proves it runs from this install
                // path; same-named processes elsewhere are left running.
                var (inScope, unreadable) = Classify(imagePath, path);

                if (inScope)
                {
                    LogService.Log($"Stopping {name} (PID {pid}) still running from \"{path}\".");
                    try
                    {
                        KillProcessTree(pid, ExitTimeoutMs);
                    }
                    catch (Exception ex)
                    {
                        // A failed kill is only logged here; the rescan below turns a surviving
                        // process into a failure.
                        LogService.LogWarning($"Could not stop PID {pid}: {ex.Message}");
                    }
                }
                else if (unreadable)
                {
                    LogService.LogWarning(
                        $"A {name} process (PID {pid}) could not be attributed to an installation " +
                        "(image path unreadable) — left running.");
                }
            }
        }

        // Verify by rescanning: a process that survived the stop attempt must break the setup.
        var survivors = new List<string>();
        // Processes are enumerated afresh, so processes killed above no longer appear and any new
        // in-scope ones count as survivors.
        foreach (var name in processNames)
        {
            foreach (var (pid, imagePath) in EnumerateProcesses(name))
            {
                // Unreadable-path processes never count as survivors, so they cannot fail the
                // task.
                if (Classify(imagePath, path).inScope)
                {
                    survivors.Add($"{name} (PID {pid}, \"{imagePath}\")");
                }
            }
        }

        if (survivors.Count > 0)
        {
            throw new InvalidOperationException(
                "Hub processes are still running from the old installation folder and could not be stopped: "
                + string.Join(", ", survivors)
                + ". A Hub flow runtime that stays alive would break the data move — stop it and run setup again.");
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Scoping verdict for one enumerated process.
    /// <para>inScope    — image path under the install path: stop it.</para>
    /// <para>unreadable — no image path could be obtained: keep and warn.</para>
    /// </summary>
    internal static (bool inScope, bool unreadable) Classify(string? imagePath, string scopePath) =>
        string.IsNullOrEmpty(imagePath)
            ? (false, true)
            : (ProcessPathScope.IsUnderInstallPath(imagePath, scopePath), false);

    /// <summary>All processes with the given name, paired with their image path.</summary>
    private static IEnumerable<(int Pid, string? ImagePath)> EnumerateByName(string name)
    {
        Process[] processes;
        try
        {
            // If enumeration fails, the name yields no processes, which also passes the
            // verification rescan.
            processes = Process.GetProcessesByName(name);
        }
        catch
        {
            yield break;
        }

        foreach (var process in processes)
        {
            int pid;
            string? image;
            try
            {
                pid = process.Id;
                image = ProcessPathScope.TryGetImagePath(process);
            }
            catch
            {
                continue; // raced with process exit
            }
            finally
            {
                // Each Process is disposed as soon as its id and path are read, including on the
                // skip path.
                process.Dispose();
            }

            yield return (pid, image);
        }
    }

    private static void KillTree(int pid, int timeoutMs)
    {
        using var process = Process.GetProcessById(pid);
        // Killing the whole tree also stops child processes, even when they run from outside the
        // install path.
        process.Kill(entireProcessTree: true);
        process.WaitForExit(timeoutMs);
    }
}
