/*
 * Kills every running process whose name matches a resolved name, and can wait for each one to
 * exit. Matches come from Process.GetProcessesByName. Each match is killed, awaited for up to
 * TimeoutSeconds and disposed in turn. A failure on one process is skipped so the rest are still
 * handled, and progress reports how many processes were actually killed.
 */
using System.Diagnostics;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.Process;

/// <summary>
/// Kills all processes matching a given process name.
/// If no process with the given name is found, the task completes silently.
/// </summary>
public class KillProcessTask : ISetupTask
{
    public string ProcessName { get; set; } = string.Empty;
    public bool WaitForExit { get; set; } = true;
    /// <summary>
    /// Applies to each process separately, so with the default, three processes that do not exit
    /// can wait up to 30 seconds in total.
    /// </summary>
    public int TimeoutSeconds { get; set; } = 10;

    public KillProcessTask() { }

    public KillProcessTask(string processName, bool waitForExit = true, int timeoutSeconds = 10)
    {
        ProcessName = processName;
        WaitForExit = waitForExit;
        TimeoutSeconds = timeoutSeconds;
    }

    public async Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        string processName = context.Resolve(ProcessName);

        // Strip .exe extension if present
        if (processName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
        {
            // GetProcessesByName takes the name without its extension, so "Setup.EXE" becomes
            // "Setup".
            processName = processName[..^4];
        }

        progress?.Report(new TaskProgress { Message = $"Killing process: {processName}" });

        System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName(processName);

        if (processes.Length == 0)
        {
            progress?.Report(new TaskProgress { Message = $"No processes named '{processName}' found" });
            return;
        }

        var timeout = TimeSpan.FromSeconds(TimeoutSeconds);
        int killed = 0;

        foreach (var process in processes)
        {
            // Checked before each process and outside the try, so cancellation propagates instead
            // of being skipped like other errors.
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                process.Kill();
                // Counted only after Kill returns, so processes whose Kill throws are not counted.
                killed++;

                if (WaitForExit)
                {
                    using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                    // The linked source ends the wait on either the timeout or the caller's
                    // cancellation, and both cases land in the catch below. After a caller's
                    // cancellation, the check at the top of the next loop pass throws.
                    cts.CancelAfter(timeout);
                    try
                    {
                        await process.WaitForExitAsync(cts.Token);
                    }
                    catch (OperationCanceledException)
                    {
                        // Timeout waiting for exit — continue anyway
                    }
                }
            }
            catch (Exception)
            {
                // Process might have already exited or we lack permissions — skip
            }
            finally
            {
                process.Dispose();
            }
        }

        progress?.Report(new TaskProgress { Message = $"Killed {killed} process(es) named '{processName}'" });
    }
}
