using Obdenix.HUB.Setup.Services;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.ServiceProcess;

namespace Obdenix.HUB.Setup.Tasks;

/// <summary>
/// Stops everything that could hold files under the install folder, in order: services, IIS sites,
/// runtime processes, leftover named processes, then a bounded wait that fails the install if
/// anything still runs from the folder.
/// </summary>
public class PreDeployCleanupTask : ISetupTask
{
    public string InstallPath { get; set; } = string.Empty;

    public string ServiceName { get; set; } = string.Empty;

    /// <summary>
    /// Generous by default because the service drains its flows on shutdown before it reports
    /// Stopped.
    /// </summary>
    public int ServiceStopTimeoutSeconds { get; set; } = 90;

    public string AdditionalServiceName { get; set; } = string.Empty;

    public string[] ProcessNames { get; set; } = Array.Empty<string>();

    /// <summary>
    /// Upper bound for the final wait; polled once a second, so 30 gives about 30 checks before the
    /// install fails.
    /// </summary>
    public int FolderFreeTimeoutSeconds { get; set; } = 30;

    public bool CleanWwwroot { get; set; }

    public async Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        var installPath = context.Resolve(InstallPath);
        // No resolvable install folder means nothing to free; the step is a no-op rather than an
        // error.
        if (string.IsNullOrEmpty(installPath))
        {
            return;
        }

        progress?.Report(new TaskProgress { Message = "Stopping the existing service so files can be replaced..." });
        // The return values are ignored: a service that will not stop is handled by the process
        // kill and the folder-free wait that follow.
        StopWindowsService(context.Resolve(ServiceName));
        StopWindowsService(context.Resolve(AdditionalServiceName));
        cancellationToken.ThrowIfCancellationRequested();

        // IIS sites serving from the installation folder keep its files loaded; stop them first.
        await Services.CleanupService.StopIisSitesAtAsync(installPath, TimeSpan.FromSeconds(10), cancellationToken).ConfigureAwait(false);

        Services.CleanupService.StopRuntimeServiceProcesses(installPath);
        cancellationToken.ThrowIfCancellationRequested();

        // Runs after the service stop so only processes that outlived it are killed, and each kill
        // is scoped to images under the install path.
        await KillLeftoverProcessesAsync(installPath, progress, cancellationToken).ConfigureAwait(false);

        // Fail before a single file is touched when something still runs from the folder.
        await WaitUntilFolderIsFreeAsync(installPath, progress, cancellationToken).ConfigureAwait(false);

        cancellationToken.ThrowIfCancellationRequested();

        // Only after the folder is confirmed free, so wwwroot files are never removed while still
        // loaded.
        if (CleanWwwroot)
        {
            Services.CleanupService.CleanupWwwroot(installPath);
        }
    }

    /// <summary>
    /// Waits until no process with an image under <paramref name="path"/> remains. The wait is bounded;
    /// when the folder does not free up in time, the install fails with the leftover processes' names.
    /// </summary>
    private async Task WaitUntilFolderIsFreeAsync(string path, IProgress<TaskProgress>? progress, CancellationToken cancellationToken)
    {
        // The deadline is checked only after a scan, so even a zero timeout scans once and
        // succeeds if the folder is already free.
        var deadline = DateTime.UtcNow.AddSeconds(FolderFreeTimeoutSeconds);
        List<string> under;
        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();
            under = ProcessesUnder(path);
            if (under.Count == 0)
            {
                return;
            }

            // A last scan always runs at or after the deadline, so the exception lists the
            // processes that were still present at that moment.
            if (DateTime.UtcNow >= deadline)
            {
                break;
            }

            progress?.Report(new TaskProgress { Message = $"Waiting for {under.Count} process(es) to release \"{path}\"..." });
            // Cancellation also interrupts the delay, not just the next loop pass.
            await Task.Delay(1000, cancellationToken).ConfigureAwait(false);
        }

        throw new InvalidOperationException(
            $"The installation folder \"{path}\" is still in use and could not be freed: {string.Join(", ", under)}. " +
            "The deployment would fail on locked files. Stop that process and run setup again.");
    }

    /// <summary>
    /// The names and ids of the configured processes whose image lies under <paramref name="path"/>.
    /// </summary>
    private List<string> ProcessesUnder(string path)
    {
        var under = new List<string>();
        // Only configured names are inspected; a process with another name running from the folder
        // is not seen here.
        foreach (var processName in ProcessNames)
        {
            // Blank entries are skipped so a stray empty string in the list cannot match every
            // process.
            if (string.IsNullOrWhiteSpace(processName))
            {
                continue;
            }

            Process[] processes;
            try
            {
                processes = Process.GetProcessesByName(processName);
            }
            catch (Exception ex)
            {
                // A failed enumeration counts as "none found" for that name, which can let the
                // wait finish early rather than hang.
                LogService.LogWarning($"Could not enumerate '{processName}' processes: {ex.Message}");
                continue;
            }

            foreach (var process in processes)
            {
                // Every Process from GetProcessesByName holds a handle; each is disposed whether
                // or not it matches.
                using (process)
                {
                    string imagePath;
                    int pid;
                    try
                    {
                        pid = process.Id;
                        imagePath = Shared.Services.ProcessPathScope.TryGetImagePath(process);
                    }
                    catch
                    {
                        // Exited (or the access was revoked) between enumeration and the image query.
                        continue;
                    }

                    if (Shared.Services.ProcessPathScope.IsUnderInstallPath(imagePath, path))
                    {
                        // PID is included so two instances of the same name stay distinguishable
                        // in the failure message.
                        under.Add($"{processName} (PID {pid})");
                    }
                }
            }
        }

        return under;
    }

    /// <summary>
    /// Kills any leftover process of the configured names whose image lives under the install path,
    /// using the shared <see cref="Shared.Tasks.KillProcessUnderPathTask"/>.
    /// </summary>
    private async Task KillLeftoverProcessesAsync(string path, IProgress<TaskProgress>? progress, CancellationToken cancellationToken)
    {
        // Each name is handled on its own; one failing kill is logged and the rest still run.
        foreach (var processName in ProcessNames)
        {
            if (string.IsNullOrWhiteSpace(processName))
            {
                continue;
            }

            try
            {
                var task = new Shared.Tasks.KillProcessUnderPathTask
                {
                    ProcessName = processName,
                    InstallPath = path
                };

                // A fresh context is passed, so the values given here are already resolved and are
                // not resolved again against this run's variables.
                await task.ExecuteAsync(new ZalveLix.Tasks.Services.TaskContext(), progress, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                LogService.LogWarning($"Could not kill leftover '{processName}' processes under {path}: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Stops a Windows service by name when it is installed and running, waiting up to
    /// <see cref="ServiceStopTimeoutSeconds"/>. Returns true when the service is missing or stopped, and
    /// false when it could not be stopped in time or at all.
    /// </summary>
    private bool StopWindowsService(string serviceName)
    {
        // An unset service name counts as "nothing to stop".
        if (string.IsNullOrWhiteSpace(serviceName))
        {
            return true;
        }

        bool exists;
        try
        {
            // Existence is checked first because the ServiceController constructor does not fail
            // for a missing service; only later calls would throw.
            exists = ServiceController.GetServices().Any(s =>
                string.Equals(s.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase));
        }
        catch (Exception ex)
        {
            LogService.LogWarning($"Could not enumerate Windows services: {ex.Message}");
            // Failing to list services is treated like a missing service; later path-scoped steps
            // still catch anything running.
            return true;
        }

        if (!exists)
        {
            return true;
        }

        try
        {
            using var controller = new ServiceController(serviceName);
            if (controller.Status == ServiceControllerStatus.Stopped)
            {
                return true;
            }

            LogService.Log($"Stopping Windows service '{serviceName}' (up to {ServiceStopTimeoutSeconds}s — the Hub drains its flows on shutdown)...");
            // Calling Stop on a service already stopping would throw; in that case only the wait
            // is needed.
            if (controller.Status != ServiceControllerStatus.StopPending)
            {
                controller.Stop();
            }

            controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(ServiceStopTimeoutSeconds));
            LogService.Log($"Windows service '{serviceName}' stopped.");
            return true;
        }
        catch (System.ServiceProcess.TimeoutException)
        {
            LogService.LogWarning($"Windows service '{serviceName}' did not stop within {ServiceStopTimeoutSeconds}s — falling back to a path-scoped process kill.");
            return false;
        }
        catch (Exception ex)
        {
            LogService.LogWarning($"Could not stop Windows service '{serviceName}': {ex.Message}");
            return false;
        }
    }
}
