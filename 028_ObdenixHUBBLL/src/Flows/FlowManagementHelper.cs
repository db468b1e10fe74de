using System.Diagnostics;
using System.IO.Compression;
using Obdenix.HUB.Flows.PipeCommunication;
using Serilog;

namespace Obdenix.HUB.Flows.Helpers;

/// <summary>
/// Starts and stops the flow runtime service processes (Obdenix.HUB.RuntimeService), which the hub
/// ships in its RuntimeService folder.
/// </summary>
public static class FlowManagementHelper
{
    private static readonly TimeSpan ShutdownTimeout = TimeSpan.FromSeconds(10);

    public static string RuntimeServiceFolder => Path.Combine(AppContext.BaseDirectory, "RuntimeService");

    /// <summary>
    /// Starts the runtime service for one flow project. The service names its pipe after this
    /// process's id and the application id, and ends itself when this process ends.
    /// </summary>
    public static Process StartRuntimeServiceProcess(string applicationId, string flowsFolder)
    {
        var fileName = Path.Combine(RuntimeServiceFolder, OperatingSystem.IsWindows() ? "Obdenix.HUB.RuntimeService.exe" : "Obdenix.HUB.RuntimeService");
        var startInfo = new ProcessStartInfo
        {
            FileName = fileName,
            WorkingDirectory = RuntimeServiceFolder,
            UseShellExecute = false,
            CreateNoWindow = true
        };
        startInfo.ArgumentList.Add("-appid");
        startInfo.ArgumentList.Add(applicationId);
        startInfo.ArgumentList.Add("-workfolder");
        startInfo.ArgumentList.Add(flowsFolder);
        startInfo.ArgumentList.Add("-parentprocess");
        startInfo.ArgumentList.Add(Environment.ProcessId.ToString());

        try
        {
            return Process.Start(startInfo);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Could not start the runtime service {FileName} for flow project {ApplicationId}", fileName, applicationId);
            return null;
        }
    }

    /// <summary>
    /// Asks the runtime service to shut down over its pipe, waits for the process to end and kills
    /// it when it does not end in time.
    /// </summary>
    public static async Task StopRuntimeServiceProcessAsync(HubFlowPipeService pipeClientService, int? pid)
    {
        if (pipeClientService != null)
        {
            using var cancellation = new CancellationTokenSource(ShutdownTimeout);
            try
            {
                await pipeClientService.ShutdownAsync(cancellation.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                Log.Warning("Flow project {ApplicationId}: the shutdown request timed out.", pipeClientService.ApplicationId);
            }
        }

        if (pid == null)
        {
            return;
        }

        Process process;
        try
        {
            process = Process.GetProcessById(pid.Value);
        }
        catch (ArgumentException)
        {
            // Already ended.
            return;
        }

        using (process)
        {
            using var wait = new CancellationTokenSource(ShutdownTimeout);
            try
            {
                await process.WaitForExitAsync(wait.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                Log.Warning("Runtime service process {Pid} did not end in time and is killed.", pid);
                process.Kill(true);
            }
        }
    }

    /// <summary>
    /// Unpacks the extension kit and the providers, when placed beside the hub as ExtensionKit.zip and
    /// Providers.zip, into the runtime service folder, where the flow runtime loads them from. The build
    /// already puts the extension process there (RuntimeService/Obdenix.ExtensionKit.Process64/, from 030's
    /// output), so archives that are not there are skipped.
    /// </summary>
    public static void UnzipExtensionKit()
    {
        foreach (var archive in new[] { "ExtensionKit.zip", "Providers.zip" })
        {
            var archivePath = Path.Combine(AppContext.BaseDirectory, archive);
            if (!File.Exists(archivePath))
            {
                continue;
            }
            try
            {
                ZipFile.ExtractToDirectory(archivePath, RuntimeServiceFolder, true);
                Log.Information("Unpacked {Archive} into {Folder}", archive, RuntimeServiceFolder);
            }
            catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException)
            {
                Log.Error(ex, "Could not unpack {Archive}", archive);
            }
        }
    }
}
