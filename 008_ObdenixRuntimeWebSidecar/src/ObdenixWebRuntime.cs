/*
 * Launches an external web runtime executable as a child process and returns a handle once the
 * runtime accepts connections. Start takes options, or defaults when none are given, and resolves
 * the executable path. It builds command-line arguments for either a named pipe or a loopback TCP
 * port, then starts the process. It polls the chosen endpoint until a connection succeeds, the
 * process exits, or the start timeout passes; if that wait fails, it kills and disposes the
 * process before rethrowing. The returned object owns the process, and disposing it kills the
 * process tree.
 */
using System.Diagnostics;
using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;

namespace Obdenix.Runtime.Web.Sidecar;

/// <summary>
/// Settings read once by ObdenixWebRuntime.Start; passing null there means every property keeps the
/// default shown here.
/// </summary>
public sealed class ObdenixWebRuntimeOptions
{
    /// <summary>Absolute path to Obdenix.Runtime.Web.exe. When null the bundled copy next to the
    /// application ("ObdenixRuntimeWeb\Obdenix.Runtime.Web\") is used.</summary>
    public string? ExecutablePath { get; set; }

    /// <summary>TCP port for the runtime to listen on. When null a free port is auto-assigned.</summary>
    public int? Port { get; set; }

    /// <summary>Name segment of the named pipe ("pipe://{PipeName}"). When set, listening happens on a
    /// pipe instead of TCP.</summary>
    public string? PipeName { get; set; }

    /// <summary>Show the runtime's window. Default is headless.</summary>
    public bool ShowWindow { get; set; }

    /// <summary>Launch with app context 'Preview' and the preview switch.</summary>
    public bool Preview { get; set; }

    /// <summary>Passes this log file path to the runtime (-Log).</summary>
    public string? LogFilePath { get; set; }

    /// <summary>How long to wait for the web server to start listening. Defaults to 30 seconds.</summary>
    public TimeSpan StartTimeout { get; set; } = TimeSpan.FromSeconds(30);
}

/// <summary>
/// Handle to a running runtime process; instances come only from Start, because the constructor is
/// private.
/// </summary>
public sealed class ObdenixWebRuntime : IDisposable
{
    /// <summary>
    /// Owned child process, killed along with its descendants and then disposed in Dispose.
    /// </summary>
    private readonly Process _process;

    private ObdenixWebRuntime(Process process, string baseUrl, string? pipeName)
    {
        _process = process;
        BaseUrl = baseUrl;
        PipeName = pipeName;
    }

    /// <summary>Base URL of the runtime ("http://127.0.0.1:8080"), or "pipe://{PipeName}" when started
    /// with a named pipe.</summary>
    public string BaseUrl { get; }

    /// <summary>
    /// Pipe name when started in pipe mode; null in TCP mode.
    /// </summary>
    public string? PipeName { get; }

    public int ProcessId => _process.Id;

    public static ObdenixWebRuntime Start(ObdenixWebRuntimeOptions? options = null)
    {
        options ??= new ObdenixWebRuntimeOptions();

        var executablePath = ResolveExecutablePath(options.ExecutablePath);

        var startInfo = new ProcessStartInfo
        {
            FileName = executablePath,
            WorkingDirectory = Path.GetDirectoryName(executablePath)!,
            UseShellExecute = false,
        };

        // A non-blank PipeName takes precedence, and Port is then ignored entirely.
        var usePipe = !string.IsNullOrWhiteSpace(options.PipeName);
        var port = 0;
        string baseUrl;

        if (usePipe)
        {
            baseUrl = $"pipe://{options.PipeName}";
            startInfo.ArgumentList.Add("--listen-pipe");
            startInfo.ArgumentList.Add(options.PipeName!);
        }
        else
        {
            port = options.Port ?? GetFreeTcpPort();
            baseUrl = $"http://127.0.0.1:{port}";
            startInfo.ArgumentList.Add($"--urls=http://127.0.0.1:{port}");
        }

        if (!options.ShowWindow)
        {
            startInfo.ArgumentList.Add("--headless");
        }

        // A context is always passed: "Preview" when Preview is true, otherwise "Hub". Preview
        // also adds the separate --preview switch.
        startInfo.ArgumentList.Add("--context");
        startInfo.ArgumentList.Add(options.Preview ? "Preview" : "Hub");

        if (options.Preview)
        {
            startInfo.ArgumentList.Add("--preview");
        }

        // A whitespace-only path counts as unset, so -Log is not passed.
        if (!string.IsNullOrWhiteSpace(options.LogFilePath))
        {
            startInfo.ArgumentList.Add("-Log");
            startInfo.ArgumentList.Add(options.LogFilePath!);
        }

        // A null result from Process.Start is turned into an exception that names the path.
        var process = Process.Start(startInfo) ?? throw new InvalidOperationException($"Could not start the Obdenix Web Runtime at '{executablePath}'.");
        // The process is running from here on; the catch keeps a failed or timed-out wait from
        // leaving it orphaned and rethrows the original exception.
        try
        {
            if (usePipe)
            {
                WaitUntilPipeListening(process, options.PipeName!, options.StartTimeout);
            }
            else
            {
                WaitUntilListening(process, port, options.StartTimeout);
            }
        }
        catch
        {
            TryKill(process);
            process.Dispose();
            throw;
        }

        return new ObdenixWebRuntime(process, baseUrl, usePipe ? options.PipeName : null);
    }

    /// <summary>
    /// An override path must exist, or FileNotFoundException is thrown. A blank override falls back
    /// to the bundled location under AppContext.BaseDirectory, which must also exist.
    /// </summary>
    private static string ResolveExecutablePath(string? overridePath)
    {
        if (!string.IsNullOrWhiteSpace(overridePath))
        {
            if (!File.Exists(overridePath))
            {
                throw new FileNotFoundException("Obdenix Web Runtime executable not found.", overridePath);
            }
            return overridePath;
        }

        var bundledPath = Path.Combine(AppContext.BaseDirectory, "ObdenixRuntimeWeb", "Obdenix.Runtime.Web", "Obdenix.Runtime.Web.exe");
        if (!File.Exists(bundledPath))
        {
            throw new FileNotFoundException(
                "Obdenix Web Runtime executable not found. The Obdenix.Runtime.Web.Sidecar package should have copied it to 'ObdenixRuntimeWeb\\Obdenix.Runtime.Web\\' next to your app. Set ObdenixWebRuntimeOptions.ExecutablePath to override.",
                bundledPath);
        }
        return bundledPath;
    }

    /// <summary>
    /// Binds a loopback listener to port 0 so the OS picks an unused port, reads that port, then
    /// releases it for the runtime to bind.
    /// </summary>
    private static int GetFreeTcpPort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }
        finally
        {
            listener.Stop();
        }
    }

    /// <summary>
    /// Each attempt waits up to 500 ms for a TCP connect, then sleeps 150 ms. The deadline is
    /// checked only between attempts, so the total wait can run past the timeout by up to one
    /// attempt. If the child exits, the loop stops early and reports its exit code.
    /// </summary>
    private static void WaitUntilListening(Process process, int port, TimeSpan timeout)
    {
        var deadline = DateTime.UtcNow + timeout;
        while (DateTime.UtcNow < deadline)
        {
            if (process.HasExited)
            {
                throw new InvalidOperationException($"The Obdenix Web Runtime exited during startup (exit code {process.ExitCode}).");
            }

            try
            {
                using var client = new TcpClient();
                // Refused connections and other socket errors fall into the catch and simply lead
                // to another attempt.
                var connect = client.BeginConnect(IPAddress.Loopback, port, null, null);
                if (connect.AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(500)) && client.Connected)
                {
                    client.EndConnect(connect);
                    return;
                }
            }
            catch
            {
                // Not yet listening.
            }

            Thread.Sleep(150);
        }

        throw new TimeoutException($"The Obdenix Web Runtime did not start listening on port {port} within {timeout.TotalSeconds:0} seconds.");
    }

    /// <summary>
    /// Polls the same way as the TCP wait, but with a local named-pipe client and a 500 ms connect
    /// timeout. Only TimeoutException and IOException mean "not ready yet"; any other exception
    /// propagates to Start's catch.
    /// </summary>
    private static void WaitUntilPipeListening(Process process, string pipeName, TimeSpan timeout)
    {
        var deadline = DateTime.UtcNow + timeout;
        while (DateTime.UtcNow < deadline)
        {
            if (process.HasExited)
            {
                throw new InvalidOperationException($"The Obdenix Web Runtime exited during startup (exit code {process.ExitCode}).");
            }

            try
            {
                using var client = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
                client.Connect(500);
                if (client.IsConnected)
                {
                    return;
                }
            }
            catch (TimeoutException)
            {
                // Pipe not listening yet.
            }
            catch (IOException)
            {
                // Pipe not listening yet.
            }

            Thread.Sleep(150);
        }

        throw new TimeoutException($"The Obdenix Web Runtime did not start listening on pipe '{pipeName}' within {timeout.TotalSeconds:0} seconds.");
    }

    /// <summary>
    /// Kills the whole tree so processes started by the runtime do not outlive it. Errors, such as
    /// the process exiting between the check and the Kill call, are swallowed.
    /// </summary>
    private static void TryKill(Process process)
    {
        try
        {
            if (!process.HasExited)
            {
                process.Kill(entireProcessTree: true);
            }
        }
        catch
        {
            // Best effort.
        }
    }

    /// <summary>
    /// Stops the runtime by killing it; no shutdown request is sent first.
    /// </summary>
    public void Dispose()
    {
        TryKill(_process);
        _process.Dispose();
    }
}
