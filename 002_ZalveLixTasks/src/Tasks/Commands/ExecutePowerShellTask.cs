/*
 * Runs a resolved PowerShell command string in a hidden powershell.exe with no profile and a
 * bypassed execution policy, optionally waiting up to TimeoutSeconds. A failed start, a timeout
 * and caller cancellation are each reported through progress and end the task without an
 * exception. Completion is reported without looking at the exit code.
 */
using System.Diagnostics;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.Commands;

public class ExecutePowerShellTask : ISetupTask
{
    public string Command { get; set; } = string.Empty;
    public bool WaitForExit { get; set; } = true;
    public int TimeoutSeconds { get; set; } = 300;
    /// <summary>
    /// When set, replaces both the start message and the completion message, which then reads
    /// "&lt;DisplayName&gt; completed".
    /// </summary>
    public string? DisplayName { get; set; }

    public ExecutePowerShellTask()
    {
    }

    public ExecutePowerShellTask(string command, bool waitForExit = true, int timeoutSeconds = 300)
    {
        Command = command;
        WaitForExit = waitForExit;
        TimeoutSeconds = timeoutSeconds;
    }

    public async Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        var resolvedCommand = context.Resolve(Command);

        progress?.Report(new TaskProgress { Message = DisplayName ?? $"Executing PowerShell: {resolvedCommand}" });

        // Double quotes inside the command are escaped as \" so the whole command stays one
        // -Command argument; e.g. Write-Host "hi" is passed as -Command "Write-Host \"hi\"".
        var startInfo = new ProcessStartInfo
        {
            FileName = "powershell.exe",
            Arguments = $"-NoProfile -ExecutionPolicy Bypass -Command \"{resolvedCommand.Replace("\"", "\\\"")}\"",
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            CreateNoWindow = true
        };

        using var process = System.Diagnostics.Process.Start(startInfo);

        if (process == null)
        {
            progress?.Report(new TaskProgress { Message = "Failed to start PowerShell" });
            return;
        }

        if (WaitForExit)
        {
            var outputTask = process.StandardOutput.ReadToEndAsync(cancellationToken);
            var errorTask = process.StandardError.ReadToEndAsync(cancellationToken);

            // The linked token fires for either the timeout or the caller's token, and both lead
            // to the same kill-and-return path below.
            using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            timeoutCts.CancelAfter(TimeSpan.FromSeconds(TimeoutSeconds));

            try
            {
                await process.WaitForExitAsync(timeoutCts.Token);
            }
            catch (OperationCanceledException)
            {
                try { process.Kill(); } catch { }
                progress?.Report(new TaskProgress { Message = "PowerShell command timed out" });
                return;
            }

            // Awaited so the redirected pipes are fully drained; the collected text is not used.
            await outputTask;
            await errorTask;
        }

        progress?.Report(new TaskProgress { Message = DisplayName != null ? $"{DisplayName} completed" : "PowerShell command executed" });
    }
}
