using System.Diagnostics;
using System.IO.Pipes;
using System.Net.Http.Json;
using Obdenix.Runtime.Web.Sidecar;
using Serilog;

namespace Obdenix.HUB.Flows.Helpers;

/// <summary>
/// Starts and stops the web runtime processes (Obdenix.Runtime.Web) the hub hosts. Each listens on
/// its own named pipe, and the hub speaks HTTP to it over that pipe.
/// </summary>
public static class WebRuntimeManagementHelper
{
    private static readonly TimeSpan StartTimeout = TimeSpan.FromSeconds(30);
    private static readonly TimeSpan StopTimeout = TimeSpan.FromSeconds(10);

    public static string WebRuntimeExecutablePath => Path.Combine(AppContext.BaseDirectory, "ObdenixRuntimeWeb", "Obdenix.Runtime.Web",
        OperatingSystem.IsWindows() ? "Obdenix.Runtime.Web.exe" : "Obdenix.Runtime.Web");

    /// <summary>An HTTP client whose every connection is a new connection to the runtime's pipe.</summary>
    public static HttpMessageInvoker CreatePipeInvoker(string pipeName)
    {
        var handler = new SocketsHttpHandler
        {
            UseProxy = false,
            AllowAutoRedirect = false,
            UseCookies = false,
            ConnectCallback = async (_, cancellationToken) =>
            {
                var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
                try
                {
                    await pipe.ConnectAsync(cancellationToken).ConfigureAwait(false);
                    return pipe;
                }
                catch
                {
                    await pipe.DisposeAsync().ConfigureAwait(false);
                    throw;
                }
            }
        };
        return new HttpMessageInvoker(handler);
    }

    /// <summary>The names of the named pipes that exist on this machine.</summary>
    public static HashSet<string> GetExistingPipeNames()
    {
        try
        {
            if (OperatingSystem.IsWindows())
            {
                return Directory.GetFiles(@"\\.\pipe\").Select(Path.GetFileName).ToHashSet(StringComparer.OrdinalIgnoreCase);
            }
            // Elsewhere .NET pipes are Unix domain sockets named CoreFxPipe_{name} in the temp folder.
            return Directory.GetFiles(Path.GetTempPath(), "CoreFxPipe_*").Select(p => Path.GetFileName(p)["CoreFxPipe_".Length..]).ToHashSet(StringComparer.Ordinal);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Log.Warning(ex, "Could not list the named pipes.");
            return new HashSet<string>();
        }
    }

    /// <summary>
    /// Starts the web runtime of one instance through the sidecar (008), listening on its pipe and
    /// logging into the instance's folder, and hands it the instance's project.pbmx to play.
    /// </summary>
    public static async Task<Process> StartWebRuntimeProcessAsync(string instanceId, string runtimesFolder, string pipeName, string boardId)
    {
        var instanceFolder = Path.Combine(runtimesFolder, instanceId);
        var runtime = await Task.Run(() => ObdenixWebRuntime.Start(new ObdenixWebRuntimeOptions
        {
            ExecutablePath = WebRuntimeExecutablePath,
            PipeName = pipeName,
            LogFilePath = Path.Combine(instanceFolder, "runtime.log"),
            StartTimeout = StartTimeout
        })).ConfigureAwait(false);
        var process = Process.GetProcessById(runtime.ProcessId);
        await File.WriteAllTextAsync(PidFile(pipeName), process.Id.ToString()).ConfigureAwait(false);

        // The runtime plays the board package posted to it under the board id the hub uses for it.
        using var invoker = CreatePipeInvoker(pipeName);
        using var request = new HttpRequestMessage(HttpMethod.Post, $"http://localhost/api/board?id={Uri.EscapeDataString(boardId)}")
        {
            Content = new ByteArrayContent(await File.ReadAllBytesAsync(Path.Combine(instanceFolder, "project.pbmx")).ConfigureAwait(false))
        };
        using var response = await invoker.SendAsync(request, CancellationToken.None).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            Log.Warning("The web runtime of instance {InstanceId} refused its board {BoardId}: {StatusCode}", instanceId, boardId, (int)response.StatusCode);
        }

        return process;
    }

    /// <summary>Sends the stored variable values to the board's data endpoint of the running runtime.</summary>
    public static async Task SetRuntimeVariablesAsync(string pipeName, string boardId, IDictionary<string, string> variables)
    {
        using var invoker = CreatePipeInvoker(pipeName);
        using var request = new HttpRequestMessage(HttpMethod.Post, $"http://localhost/api/boards/{boardId}/data")
        {
            // The runtime's VariablesWrite: the values by variable name.
            Content = JsonContent.Create(new { Variables = variables })
        };
        using var response = await invoker.SendAsync(request, CancellationToken.None).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            Log.Warning("The web runtime on pipe {PipeName} refused the stored variables: {StatusCode}", pipeName, (int)response.StatusCode);
        }
    }

    /// <summary>Ends a web runtime process, waiting for it a little before it is killed.</summary>
    public static async Task StopRuntimeProcessAsync(int? pid)
    {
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
            return;
        }
        using (process)
        {
            try
            {
                process.CloseMainWindow();
                using var wait = new CancellationTokenSource(StopTimeout);
                await process.WaitForExitAsync(wait.Token).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is OperationCanceledException or InvalidOperationException)
            {
                if (!process.HasExited)
                {
                    process.Kill(true);
                }
            }
        }
    }

    /// <summary>
    /// Kills the web runtime an earlier hub run left listening on this pipe, found by the process id
    /// that run wrote when it started it.
    /// </summary>
    public static void TryKillOrphanedRuntime(string pipeName)
    {
        try
        {
            if (!File.Exists(PidFile(pipeName)) || !int.TryParse(File.ReadAllText(PidFile(pipeName)), out var pid))
            {
                return;
            }
            using var process = Process.GetProcessById(pid);
            if (process.ProcessName.StartsWith("Obdenix.Runtime.Web", StringComparison.OrdinalIgnoreCase))
            {
                process.Kill(true);
                Log.Information("Killed the orphaned web runtime {Pid} on pipe {PipeName}", pid, pipeName);
            }
        }
        catch (Exception ex) when (ex is ArgumentException or InvalidOperationException or IOException or System.ComponentModel.Win32Exception)
        {
            Log.Verbose(ex, "No orphaned web runtime on pipe {PipeName}", pipeName);
        }
    }

    private static string PidFile(string pipeName) => Path.Combine(Path.GetTempPath(), pipeName + ".pid");
}
